/*
 * Converts the S049 analog output settings command between properties and datagram bytes. The
 * payload is a selector byte, four floats for the current and O2 limits, a unit byte, an alarm
 * selector byte and two 16-bit alarm words, 23 bytes in all. PrepareDatagramInternal writes the
 * fields and ParseInternal reads them in that same order, reversing BitConverter's host byte order
 * for every multi-byte value. As a command, no comstat follows.
 */
namespace selrodor.M400.Messages
{
    using System;
    using System.Linq;

    using Base;
    
    /// <summary>
    /// This is the S049 (set AOUT parameters command): SetAoSettingsCommandMessage.
    /// </summary>
    public class SetAoSettingsCommandMessage : M400CommandMessage
    {
        public SetAoSettingsCommandMessage(byte[] bytes)
            : base("S049")
        {
            this.ParseInternal(bytes);
        }

        /// <summary>
        /// Arguments map by position: 0 and 70 go to AoILow and AoIHigh, 0 and 20.95 go to AoO2min
        /// and AoO2max, and both alarm words are 0.
        /// </summary>
        public SetAoSettingsCommandMessage()
            : this(AoSelectorType.OxygenValue,
                  0,
                  70,
                  0,
                  20.95f,
                  O2UnitCodeType.PercentO2,
                  AoAlarmSelectorType.AlarmCurrent22m,
                  0,
                  0)
        {
        }

        /// <summary>
        /// Values are stored as given; nothing here checks that AoILow is below AoIHigh or that
        /// AoO2min is below AoO2max.
        /// </summary>
        public SetAoSettingsCommandMessage(
            AoSelectorType aoSelector,
            float aoIlow,
            float aoIhigh,
            float aoO2min,
            float aoO2max,
            O2UnitCodeType o2UnitCode,
            AoAlarmSelectorType alarmSelector,
            ushort alarmSelection,
            ushort extendedAlarmSelection)
            : base("S049")
        {
            this.AoSelector = aoSelector;
            this.AoILow = aoIlow;
            this.AoIHigh = aoIhigh;
            this.AoO2min = aoO2min;
            this.AoO2max = aoO2max;
            this.O2UnitCode = o2UnitCode;
            this.AlarmSelector = alarmSelector;
            this.AlarmSelection = alarmSelection;
            this.ExtendedAlarmSelection = extendedAlarmSelection;
        }

        public AoSelectorType AoSelector { get; set; }

        public float AoILow { get; set; }

        public float AoIHigh { get; set; }

        public float AoO2min { get; set; }

        public float AoO2max { get; set; }

        public O2UnitCodeType O2UnitCode { get; set; }

        public AoAlarmSelectorType AlarmSelector { get; set; }

        public ushort AlarmSelection { get; set; }

        public ushort ExtendedAlarmSelection { get; set; }

        protected override void PrepareDatagramInternal()
        {
            this.InitializeCommandDatagram();
            // Enum fields are sent as one byte of their numeric value. The three enum bytes sit at
            // payload offsets 0, 17 and 18, around the four floats at 1 through 16.
            this.AppendByte((byte) this.AoSelector);
            this.AppendBytes(BitConverter.GetBytes(this.AoILow).Reverse().ToArray());
            this.AppendBytes(BitConverter.GetBytes(this.AoIHigh).Reverse().ToArray());
            this.AppendBytes(BitConverter.GetBytes(this.AoO2min).Reverse().ToArray());
            this.AppendBytes(BitConverter.GetBytes(this.AoO2max).Reverse().ToArray());
            this.AppendByte((byte) this.O2UnitCode);
            this.AppendByte((byte) this.AlarmSelector);
            // The two ushort alarm words fill payload offsets 19–20 and 21–22, each reversed from
            // host order; for example, 0x0003 becomes 00 03 on a little-endian machine.
            this.AppendBytes(BitConverter.GetBytes(this.AlarmSelection).Reverse().ToArray());
            this.AppendBytes(BitConverter.GetBytes(this.ExtendedAlarmSelection).Reverse().ToArray());
            this.FinalizeCommandDatagram();
        }

        protected void ParseInternal(byte[] bytes)
        {
            // Rewinds so each Extract call takes the next field. The sequence must match
            // PrepareDatagramInternal byte for byte, since a wrong width here misreads every later
            // field.
            this.ResetDatagramParser();
            this.AoSelector = (AoSelectorType) this.ExtractByte(bytes);
            this.AoILow = BitConverter.ToSingle(this.ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            this.AoIHigh =
                BitConverter.ToSingle(this.ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            this.AoO2min =
                BitConverter.ToSingle(this.ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            this.AoO2max =
                BitConverter.ToSingle(this.ExtractBytes(bytes, 4).Reverse().ToArray(), 0);
            // The enum casts accept any byte, including values with no defined member.
            this.O2UnitCode = (O2UnitCodeType) this.ExtractByte(bytes);
            this.AlarmSelector = (AoAlarmSelectorType) this.ExtractByte(bytes);
            this.AlarmSelection =
                BitConverter.ToUInt16(this.ExtractBytes(bytes, 2).Reverse().ToArray(), 0);
            this.ExtendedAlarmSelection =
                BitConverter.ToUInt16(this.ExtractBytes(bytes, 2).Reverse().ToArray(), 0);
        }
    }
}
