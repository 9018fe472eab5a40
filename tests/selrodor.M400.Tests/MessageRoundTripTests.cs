/*
 * Round-trip tests, one per opcode, that serialize a command and a reply with GetBytes, validate
 * the frame, parse it back and compare every public property. Commands must keep NoError through
 * both validation and parsing, and must parse to the same concrete class. Replies are built with a
 * non-NoError code, checked only by the validity flag, and must parse to the same class with equal
 * fields. AssertSameFields is also used by ProtocolHandlerTests to compare messages that crossed
 * the serial link.
 */
using selrodor.M400.Messages;
using selrodor.M400.Messages.Base;
using Xunit;
using static selrodor.M400.Messages.Base.M400Message;

namespace selrodor.M400.Tests
{
    /// <summary>
    /// Each command/reply pair is built, framed, validated and parsed back as ProtocolHandler does.
    /// </summary>
    public class MessageRoundTripTests
    {
        /// <summary>
        /// Making the helper generic lets Assert.IsType prove that the parser chose the class
        /// matching the opcode, not just some command.
        /// </summary>
        static void AssertCommandRoundTrip<T>(T sent) where T : M400CommandMessage
        {
            var bytes = sent.GetBytes();
            // The error code from validation is passed by ref into ParseMessage, so it must be
            // NoError before parsing and still be NoError afterwards.
            Assert.True(ValidateCommandMessage(bytes, out var errorCode));
            Assert.Equal(M400ComstatErrorCode.NoError, errorCode);
            var parsed = M400CommandMessage.ParseMessage(bytes, ref errorCode);
            Assert.Equal(M400ComstatErrorCode.NoError, errorCode);
            AssertSameFields(sent, Assert.IsType<T>(parsed));
        }

        static void AssertReplyRoundTrip<T>(T sent) where T : M400ResponseMessage
        {
            // A reply built with a non-NoError code shows that the error byte itself is written
            // and read back.
            Assert.NotEqual(M400ComstatErrorCode.NoError, sent.ErrorCode);
            var bytes = sent.GetBytes();
            Assert.True(ValidateResponseMessage(bytes));
            // Responses are parsed without an error-code argument, so the validity flag and the
            // field comparison are the only checks on the reply path.
            AssertSameFields(sent, Assert.IsType<T>(M400ResponseMessage.ParseMessage(bytes)));
        }

        /// <summary>
        /// Reads each public property of the expected object's runtime type and compares it with
        /// the same property on the actual object. The char[] fields rely on xUnit comparing
        /// collections item by item, and Opcode and ErrorCode are compared too because they are
        /// properties.
        /// </summary>
        internal static void AssertSameFields(object expected, object actual)
        {
            foreach (var property in expected.GetType().GetProperties())
            {
                Assert.Equal(property.GetValue(expected), property.GetValue(actual));
            }
        }

        [Fact]
        public void G003_GetRawTemp()
        {
            AssertCommandRoundTrip(new GetRawTempCommandMessage());
            // The float values are exact binary fractions (for example 21.5 is 10101.1 in binary),
            // so exact equality after the round trip does not depend on rounding.
            AssertReplyRoundTrip(new GetRawTempResponseMessage(21.5f, 1, M400ComstatErrorCode.CrcError));
        }

        [Fact]
        public void G000_GetPhaseTboardComp()
        {
            AssertCommandRoundTrip(new GetPhaseTboardCompCommandMessage());
            // 0x0102 and 0x0304 have two different bytes each, so swapping the high and low bytes
            // would change the value (0x0102 would become 0x0201) and fail the comparison.
            AssertReplyRoundTrip(new GetPhaseTboardCompResponseMessage(1.25f, 30.5f, 1, 0x0102, 0x0304, M400ComstatErrorCode.WrongParamCount));
        }

        [Fact]
        public void S001_SetFactoryCal()
        {
            AssertCommandRoundTrip(new SetFactoryCalCommandMessage(1.5f, 2.5f, 3.5f, 4.5f, 5.5f, 6.5f, 7.5f, 8.5f, 9.5f, 1, 1013, 50, 35, 1000, 60, 12, "12/31/26".ToCharArray(), "23:59".ToCharArray()));
            AssertReplyRoundTrip(new SetFactoryCalResponseMessage(M400ComstatErrorCode.OtherError));
        }

        [Fact]
        public void G002_GetFactoryCal()
        {
            AssertCommandRoundTrip(new GetFactoryCalCommandMessage());
            // A negative first value checks that the sign survives serialization.
            AssertReplyRoundTrip(new GetFactoryCalResponseMessage(-1.5f, 2.5f, 3.5f, 4.5f, 5.5f, 6.5f, 7.5f, 8.5f, 9.5f, 1, 1013, 50, 35, 1000, 60, 12, "01/02/26".ToCharArray(), "08:15".ToCharArray(), M400ComstatErrorCode.Timeout));
        }

        [Fact]
        public void S011_SetISMTimeReset()
        {
            AssertCommandRoundTrip(new SetISMResetTimeCommandMessage());
            // The command SetISMResetTime is answered by SetISMTimeResetResponseMessage; the words
            // in the two class names are in a different order.
            AssertReplyRoundTrip(new SetISMTimeResetResponseMessage(M400ComstatErrorCode.CrcError));
        }

        [Fact]
        public void S010_SetISMDataConst()
        {
            AssertCommandRoundTrip(new SetISMDataConstCommandMessage("Probe 4242 AB".ToCharArray(), "1234567".ToCharArray(), "7654321".ToCharArray(), "1.23".ToCharArray(), "52206125".ToCharArray(), "30014101".ToCharArray(), 4, 6));
            AssertReplyRoundTrip(new SetISMDataConstResponseMessage(M400ComstatErrorCode.WrongParamCount));
        }

        [Fact]
        public void S014_SetMaxBoardTempReset()
        {
            AssertCommandRoundTrip(new SetMaxBoardTempResetCommandMessage());
            AssertReplyRoundTrip(new SetMaxBoardTempResetResponseMessage(M400ComstatErrorCode.Timeout));
        }

        [Fact]
        public void G049_GetAoSettings()
        {
            AssertCommandRoundTrip(new GetAoSettingsCommandMessage());
            // The enum arguments and the distinct-byte values 0x1234 and 0x5678 check both the
            // enum encoding and the byte order of the 16-bit fields.
            AssertReplyRoundTrip(new GetAoSettingsResponseMessage(AoSelectorType.NA20, 4f, 20f, 1f, 25f, O2UnitCodeType.ppm, AoAlarmSelectorType.AlarmCurrent3m6, 0x1234, 0x5678, M400ComstatErrorCode.OtherError));
        }

        [Fact]
        public void G052_GetAoHold()
        {
            AssertCommandRoundTrip(new GetAoHoldCommandMessage());
            // The float 3.6 is not an exact binary fraction, so this case passes only if the value
            // is carried without any change on the way through.
            AssertReplyRoundTrip(new GetAoHoldResponseMessage(AoHoldModeType.AlarmCurrent, 3.6f, AoHoldTestType.HoldModeActive, M400ComstatErrorCode.CrcError));
        }

        [Fact]
        public void S052_SetAoHold()
        {
            AssertCommandRoundTrip(new SetAoHoldCommandMessage(AoHoldModeType.LastValidReading, 21.25f, AoHoldTestType.NormalModeActive));
            AssertReplyRoundTrip(new SetAoHoldResponseMessage(M400ComstatErrorCode.UnknownCommand));
        }

        [Fact]
        public void S049_SetAoSettings()
        {
            // A different selector, unit and range from the G049 reply means a parser that mixed
            // up these two message layouts would be caught.
            AssertCommandRoundTrip(new SetAoSettingsCommandMessage(AoSelectorType.MA_0_20, 0.5f, 19.5f, 2f, 30f, O2UnitCodeType.mbar, AoAlarmSelectorType.AlarmCurrent3m6, 0x0A0B, 0x0C0D));
            AssertReplyRoundTrip(new SetAoSettingsResponseMessage(M400ComstatErrorCode.OtherError));
        }

        [Fact]
        public void G124_GetISMData()
        {
            AssertCommandRoundTrip(new GetISMDataCommandMessage());
            // This reply has the most arguments of the twelve cases: sixteen, mixing text, integer
            // and float fields.
            AssertReplyRoundTrip(new GetISMDataResponseMessage("Probe 4242 AB".ToCharArray(), "1234567".ToCharArray(), "7654321".ToCharArray(), "2.10".ToCharArray(), "1.05".ToCharArray(), "52206125".ToCharArray(), "30014101".ToCharArray(), 4, 6, "0003".ToCharArray(), "0012345".ToCharArray(), "0006789".ToCharArray(), 45.5f, 210.25f, 1, M400ComstatErrorCode.Timeout));
        }
    }
}
