/*
 * Unit tests of M400 frame handling that work on byte arrays without any serial port. They cover
 * the CRC check value, the error code that command validation reports for each kind of damaged
 * frame, and the magic-byte order that response validation expects. They also check that buffers
 * are complete only once the whole frame has arrived, that an unknown opcode gives null, and that
 * an error response is framed around the failing command. UnknownCommandFrame is also used by
 * ProtocolHandlerTests to put a correctly framed foreign opcode on the wire.
 */
using System.Linq;
using System.Text;
using selrodor.M400.Messages;
using selrodor.M400.Messages.Base;
using Xunit;
using static selrodor.M400.Messages.Base.M400Message;

namespace selrodor.M400.Tests
{
    public class FramingTests
    {
        /// <summary>
        /// A well-framed command whose opcode is none of the twelve.
        /// </summary>
        internal static byte[] UnknownCommandFrame(string opcode)
        {
            // Starting from a real command frame keeps the magic bytes and length field correct,
            // so only the opcode and CRC need changing.
            var bytes = new GetRawTempCommandMessage().GetBytes();
            // The new opcode is copied over the existing opcode bytes, so it should be
            // OpcodeLength characters long or it will spill into the following bytes.
            Encoding.ASCII.GetBytes(opcode).CopyTo(bytes, OffsetCommand);
            // The CRC covers everything from OffsetCommand up to, but not including, the CRC bytes
            // at the end, so the magic bytes and length field are outside it.
            var crc = Crc16.Compute(bytes, OffsetCommand, bytes.Length - CrcBytesLength - OffsetCommand);
            // The CRC is stored high byte first in the last two bytes of the frame.
            bytes[^2] = (byte)(crc >> 8);
            bytes[^1] = (byte)crc;
            return bytes;
        }

        /// <summary>
        /// Asserts the reported error code here and returns the validity flag, so each case below
        /// checks both results in one line.
        /// </summary>
        static bool Validate(byte[] bytes, M400ComstatErrorCode expected)
        {
            var valid = ValidateCommandMessage(bytes, out var errorCode);
            Assert.Equal(expected, errorCode);
            return valid;
        }

        [Fact]
        public void Crc16_GivesCcittFalseCheckValue()
        {
            // The leading 'x' is skipped by the offset of 1, which shows that Compute honours the
            // offset and hashes exactly the nine digits.
            Assert.Equal(0x29B1, Crc16.Compute(Encoding.ASCII.GetBytes("x123456789"), 1, 9));
        }

        [Fact]
        public void ValidateCommandMessage_ReportsEachFault()
        {
            var good = new SetAoHoldCommandMessage().GetBytes();
            Assert.True(Validate(good, M400ComstatErrorCode.NoError));

            // Putting the magic bytes in response order gives OtherError rather than CrcError,
            // because the CRC does not cover the magic bytes.
            var reversedMagic = good.ToArray();
            reversedMagic[0] = MagicByteDA;
            reversedMagic[1] = MagicByteSA;
            Assert.False(Validate(reversedMagic, M400ComstatErrorCode.OtherError));

            var flippedCrc = good.ToArray();
            // Flipping every bit of the CRC low byte is the one fault here that produces CrcError.
            flippedCrc[^1] ^= 0xFF;
            Assert.False(Validate(flippedCrc, M400ComstatErrorCode.CrcError));

            var wrongLength = good.ToArray();
            // Adding one to the length field's low byte makes the declared length disagree with
            // the array length, and validation treats that as OtherError.
            wrongLength[OffsetMessageLengthLSB]++;
            Assert.False(Validate(wrongLength, M400ComstatErrorCode.OtherError));

            // A nine-byte prefix and a null array are both rejected with OtherError instead of
            // throwing.
            Assert.False(Validate(good.Take(9).ToArray(), M400ComstatErrorCode.OtherError));
            Assert.False(Validate(null, M400ComstatErrorCode.OtherError));
        }

        [Fact]
        public void ValidateResponseMessage_RefusesCommandOrder()
        {
            var reply = new SetAoHoldResponseMessage().GetBytes();
            Assert.True(ValidateResponseMessage(reply));
            // Command frames start with MagicByteSA followed by MagicByteDA, and responses use the
            // reverse order, so a reply in command order fails.
            reply[0] = MagicByteSA;
            reply[1] = MagicByteDA;
            Assert.False(ValidateResponseMessage(reply));
        }

        [Fact]
        public void CheckBuffers_NeedTheWholeFrame()
        {
            var command = new SetAoHoldCommandMessage().GetBytes();
            var reply = new GetAoHoldResponseMessage().GetBytes();
            Assert.True(CheckCommandBuffer(command));
            Assert.True(CheckResponseBuffer(reply));
            // Dropping only the final CRC byte is enough to make both checks false, so a buffer
            // counts as complete only once the whole frame is there.
            Assert.False(CheckCommandBuffer(command.Take(command.Length - 1).ToArray()));
            Assert.False(CheckResponseBuffer(reply.Take(reply.Length - 1).ToArray()));
        }

        [Fact]
        public void ParseMessage_UnknownOpcode_GivesNullAndUnknownCommand()
        {
            var bytes = UnknownCommandFrame("X999");
            Assert.True(ValidateCommandMessage(bytes, out var errorCode));
            // The frame passes validation, so the failure is reported only by ParseMessage, which
            // returns null and sets UnknownCommand through the ref argument.
            Assert.Null(M400CommandMessage.ParseMessage(bytes, ref errorCode));
            Assert.Equal(M400ComstatErrorCode.UnknownCommand, errorCode);
        }

        [Fact]
        public void ErrorResponse_AnswersTheFailingCommand()
        {
            var reply = new M400ErrorResponseMessage(new SetFactoryCalCommandMessage().GetBytes(), M400ComstatErrorCode.WrongParamCount).GetBytes();
            Assert.True(ValidateResponseMessage(reply));
            // The reply opcode is the command's opcode with a lowercase first letter, so S001 is
            // answered as s001, and the error code byte follows directly after it.
            Assert.Equal("s001", Encoding.ASCII.GetString(reply, OffsetCommand, OpcodeLength));
            Assert.Equal((byte)M400ComstatErrorCode.WrongParamCount, reply[OffsetCommand + OpcodeLength]);

            // A datagram too short (or null) to hold an opcode still gets a framed reply.
            var shortReply = new M400ErrorResponseMessage(new byte[8], M400ComstatErrorCode.OtherError).GetBytes();
            Assert.True(ValidateResponseMessage(shortReply));
            Assert.Equal((byte)M400ComstatErrorCode.OtherError, shortReply[OffsetCommand + OpcodeLength]);
            // A null datagram produces exactly the same reply bytes as an eight-byte zero array.
            Assert.Equal(shortReply, new M400ErrorResponseMessage((byte[])null, M400ComstatErrorCode.OtherError).GetBytes());
        }
    }
}
