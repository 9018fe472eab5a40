/*
 * Converts the S052 analog output hold command between properties and datagram bytes: a mode byte,
 * a four-byte float current and a test byte, 6 bytes in all. PrepareDatagramInternal and
 * ParseInternal share that order. Being a command, parsing reads no comstat after the last field.
 */
namespace selrodor.M400.Messages
{
    using System;
    using System.Linq;

    using Base;

    /// <summary>
    /// This is the S052 (set AOUT hold command): SetAoHoldCommandMessage.
    /// </summary>
    public class SetAoHoldCommandMessage : M400CommandMessage
    {
        public SetAoHoldCommandMessage(byte[] bytes)
            : base("S052")
        {
            this.ParseInternal(bytes);
        }

        /// <summary>
        /// Defaults to hold disabled, a fixed current of 13.3 and the HoldModeActive test value.
        /// </summary>
        public SetAoHoldCommandMessage()
            : this(AoHoldModeType.Disable, 13.3f, AoHoldTestType.HoldModeActive)
        {
        }

        public SetAoHoldCommandMessage(
            AoHoldModeType aoHoldMode,
            float aoFixedCurrent,
            AoHoldTestType aoHoldTest)
            : base("S052")
        {
            this.AoHoldMode = aoHoldMode;
            this.AoHoldFixedCurrent = aoFixedCurrent;
            this.AoHoldTest = aoHoldTest;
        }

        public AoHoldModeType AoHoldMode { get; set; }

        public float AoHoldFixedCurrent { get; set; }

        public AoHoldTestType AoHoldTest { get; set; }

        protected override void PrepareDatagramInternal()
        {
            this.InitializeCommandDatagram();
            // Each enum is written as a single byte of its numeric value.
            this.AppendByte((byte) this.AoHoldMode);
            this.AppendBytes(BitConverter.GetBytes(this.AoHoldFixedCurrent).Reverse().ToArray());
            this.AppendByte((byte) this.AoHoldTest);
            this.FinalizeCommandDatagram();
        }

        protected void ParseInternal(byte[] bytes)
        {
            this.ResetDatagramParser();
            // A byte that matches no defined member still converts, giving an enum holding that
            // number.
            this.AoHoldMode = (AoHoldModeType) this.ExtractByte(bytes);
            this.AoHoldFixedCurrent =
                BitConverter.ToSingle(this.ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            this.AoHoldTest = (AoHoldTestType) this.ExtractByte(bytes);
        }
    }
}
