/*
 * Base class for response messages. ParseMessage reads the ASCII opcode from a raw frame and hands
 * the whole byte array to the matching subclass constructor. Subclasses can call ExtractComStat to
 * fill ErrorCode from the status byte that sits just before the trailing CRC.
 */
using System;
using System.Text;

/************************************************
 * M400ResponseMessage.cs - Base Class for Response Message housekeeping
 * Contains Response Message constants
 * Contains Parse Message method
 * Contains ExtractComStat Method
 ***********************************************/

namespace selrodor.M400.Messages.Base
{
    public abstract class M400ResponseMessage : M400Message
    {
        /// <summary>
        /// Response opcodes are four ASCII characters. Get and set forms of one setting share the
        /// same number and differ only in the leading letter, as g052 and s052 do.
        /// </summary>
        public const string ResponseOpcodeGetRawTemp = "g003";
        public const string ResponseOpcodeGetPhaseTboardComp = "g000";

        public const string ResponseOpcodeSetFactoryCal = "s001";
        public const string ResponseOpcodeGetFactoryCal = "g002";

        public const string ResponseOpcodeSetISMTimeReset = "s011";
        public const string ResponseOpcodeSetISMDataConst = "s010";
        public const string ResponseOpcodeSetMaxBoardTempReset = "s014";
        public const string ResponseOpcodeGetAoSettings = "g049";

        public const string ResponseOpcodeGetAoHold = "g052";
        public const string ResponseOpcodeSetAoHold = "s052";
        public const string ResponseOpcodeSetAoSettings = "s049";

        public const string ResponseOpcodeGetISMData = "g124";

        protected M400ResponseMessage(String opcode, M400ComstatErrorCode errorCode = M400ComstatErrorCode.NoError) : base(opcode)
        {
            this.ErrorCode = errorCode;
        }

        /// <summary>
        /// Stays at the constructor value, NoError by default, until a subclass sets it, usually
        /// through ExtractComStat.
        /// </summary>
        public M400ComstatErrorCode ErrorCode { get; protected set; }

        public static M400ResponseMessage ParseMessage(byte[] bytes)
        {
            // Encoding.ASCII.GetString throws if the array is null or shorter than OffsetCommand
            // plus OpcodeLength, so a truncated frame fails here before any dispatch.
            String opcode = Encoding.ASCII.GetString(bytes, OffsetCommand, OpcodeLength);

            // string.Equals is ordinal and case-sensitive, so "G003" matches nothing.
            if (ResponseOpcodeGetRawTemp.Equals(opcode))
            {
                return new GetRawTempResponseMessage(bytes);
            }
            else if (ResponseOpcodeGetPhaseTboardComp.Equals(opcode))
            {
                return new GetPhaseTboardCompResponseMessage(bytes);
            }
            else if (ResponseOpcodeSetFactoryCal.Equals(opcode))
            {
                return new SetFactoryCalResponseMessage(bytes);
            }
            else if (ResponseOpcodeGetFactoryCal.Equals(opcode))
            {
                return new GetFactoryCalResponseMessage(bytes);
            }
            else if (ResponseOpcodeSetISMTimeReset.Equals(opcode))
            {
                return new SetISMTimeResetResponseMessage(bytes);
            }
            else if (ResponseOpcodeSetISMDataConst.Equals(opcode))
            {
                return new SetISMDataConstResponseMessage(bytes);
            }
            else if (ResponseOpcodeSetMaxBoardTempReset.Equals(opcode))
            {
                return new SetMaxBoardTempResetResponseMessage(bytes);
            }
            else if (ResponseOpcodeGetAoSettings.Equals(opcode))
            {
                return new GetAoSettingsResponseMessage(bytes);
            }
            else if (ResponseOpcodeGetAoHold.Equals(opcode))
            {
                return new GetAoHoldResponseMessage(bytes);
            }
            else if (ResponseOpcodeSetAoHold.Equals(opcode))
            {
                return new SetAoHoldResponseMessage(bytes);
            }
            else if (ResponseOpcodeSetAoSettings.Equals(opcode))
            {
                return new SetAoSettingsResponseMessage(bytes);
            }
            else if (ResponseOpcodeGetISMData.Equals(opcode))
            {
                return new GetISMDataResponseMessage(bytes);
            }
            // Callers must check for null, which signals an unrecognised opcode rather than an
            // exception.
            return null;
        }

        protected void ExtractComStat(byte[] bytes)
        {
            // The length field is big-endian: MSB 0x01 and LSB 0x02 give 0x0102, which is 258.
            int byteCount = (bytes[OffsetMessageLengthMSB] << 8) | bytes[OffsetMessageLengthLSB];
            // If the declared length runs past the received bytes, ErrorCode is left unchanged
            // instead of reading out of range.
            if ((byteCount + HeaderLength) <= bytes.Length)
            {
                // The body ends with ComStatLength status bytes followed by CrcBytesLength CRC
                // bytes, so this index points at the first status byte.
                ErrorCode = (M400ComstatErrorCode)bytes[HeaderLength + byteCount - CrcBytesLength - ComStatLength];
            }
        }
    }
}
