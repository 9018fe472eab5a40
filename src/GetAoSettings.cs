/*
 * Defines the G049 request and its g049 reply, which carries an output selector, four float
 * limits, an O2 unit code, an alarm selector and two 16-bit alarm words. The command has no
 * payload. A reply object is filled either through its constructors, then serialized by
 * PrepareDatagramInternal, or from received bytes by ParseInternal. These two methods must walk
 * the fields in the same order and with the same widths, or every field after the first mismatch
 * is read shifted.
 */
using System;
using System.Linq;
using selrodor.M400.Messages.Base;

namespace selrodor.M400.Messages
{
    public class GetAoSettingsCommandMessage : M400CommandMessage
    {
        public GetAoSettingsCommandMessage(byte[] bytes)
            : base("G049")
        {
        }

        public GetAoSettingsCommandMessage()
            : base("G049")
        {
        }

        protected override void PrepareDatagramInternal()
        {
            InitializeCommandDatagram();
            FinalizeCommandDatagram();
        }
    }

    /// <summary>
    /// Reply g049. Payload is 23 bytes: selector(1), four big-endian floats (16), unit code(1),
    /// alarm selector(1), and two big-endian UInt16 alarm words (4).
    /// </summary>
    public class GetAoSettingsResponseMessage : M400ResponseMessage
    {
        public GetAoSettingsResponseMessage(byte[] bytes)
            : base("g049", M400ComstatErrorCode.NoError)
        {
            ParseInternal(bytes);
        }

        public GetAoSettingsResponseMessage()
            : this(M400ComstatErrorCode.NoError)
        {
        }

        /// <summary>
        /// With no arguments, all four float limits and both alarm words default to zero.
        /// </summary>
        public GetAoSettingsResponseMessage(M400ComstatErrorCode errorCode)
            : this(
            AoSelectorType.Single_Low_Range_Oxygen,
            0.0f,
            0.0f,
            0.0f,
            0.0f,
            O2UnitCodeType.PercentO2,
            AoAlarmSelectorType.System_Disabled,
            0,
            0,
            errorCode)
        {
        }

        public GetAoSettingsResponseMessage(
            AoSelectorType aoSelector,
            float aoIlow,
            float aoIhigh,
            float aoO2min,
            float aoO2max,
            O2UnitCodeType o2UnitCode,
            AoAlarmSelectorType alarmSelector,
            ushort alarmSelection,
            ushort extendedAlarmSelection,
            M400ComstatErrorCode errorCode)
            : base("g049", errorCode)
        {
            AoSelector = aoSelector;
            AoILow = aoIlow;
            AoIHigh = aoIhigh;
            AoO2min = aoO2min;
            AoO2max = aoO2max;
            O2UnitCode = o2UnitCode;
            AlarmSelector = alarmSelector;
            AlarmSelection = alarmSelection;
            ExtendedAlarmSelection = extendedAlarmSelection;
        }

        #region Arguments

        public AoSelectorType AoSelector { get; set; }
        public float AoILow { get; set; }
        public float AoIHigh { get; set; }
        public float AoO2min { get; set; }
        public float AoO2max { get; set; }
        public O2UnitCodeType O2UnitCode { get; set; }
        public AoAlarmSelectorType AlarmSelector { get; set; }
        public UInt16 AlarmSelection { get; set; }
        public UInt16 ExtendedAlarmSelection { get; set; }

        #endregion

        protected override void PrepareDatagramInternal()
        {
            InitializeResponseDatagram();

            AppendByte((byte)AoSelector);
            // Each float is 4 bytes from BitConverter, reversed from host order. Writing AoILow
            // before AoIHigh, and AoO2min before AoO2max, is part of the layout that ParseInternal
            // expects.
            AppendBytes(BitConverter.GetBytes(AoILow).Reverse().ToArray());
            AppendBytes(BitConverter.GetBytes(AoIHigh).Reverse().ToArray());
            AppendBytes(BitConverter.GetBytes(AoO2min).Reverse().ToArray());
            AppendBytes(BitConverter.GetBytes(AoO2max).Reverse().ToArray());
            AppendByte((byte)O2UnitCode);
            AppendByte((byte)AlarmSelector);
            // A UInt16 yields 2 bytes, reversed the same way. For example, 0x0102 is sent as 01 02
            // on a little-endian host.
            AppendBytes(BitConverter.GetBytes(AlarmSelection).Reverse().ToArray());
            AppendBytes(BitConverter.GetBytes(ExtendedAlarmSelection).Reverse().ToArray());

            FinalizeResponseDatagram(ErrorCode);
        }

        protected void ParseInternal(byte[] bytes)
        {
            // The Extract calls take no offset, so each one continues where the previous one
            // stopped. Resetting first makes the reads start over, and the sequence below mirrors
            // PrepareDatagramInternal.
            ResetDatagramParser();

            // An enum cast accepts any byte value, including one that matches no defined member.
            AoSelector = (AoSelectorType)ExtractByte(bytes);
            AoILow = BitConverter.ToSingle(ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            AoIHigh = BitConverter.ToSingle(ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            AoO2min = BitConverter.ToSingle(ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            AoO2max = BitConverter.ToSingle(ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            O2UnitCode = (O2UnitCodeType)ExtractByte(bytes);
            AlarmSelector = (AoAlarmSelectorType)ExtractByte(bytes);
            // The two bytes are reversed back into host order before conversion, undoing the
            // reversal done when writing.
            AlarmSelection = BitConverter.ToUInt16(ExtractBytes(bytes, 2).Reverse().ToArray(), 0);
            ExtendedAlarmSelection = BitConverter.ToUInt16(ExtractBytes(bytes, 2).Reverse().ToArray(), 0);

            // The status is read only after all 23 payload bytes have been consumed.
            ExtractComStat(bytes);
        }
    }
}
