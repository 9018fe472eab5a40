/*
 * Turns a received command datagram into a typed message by its four opcode characters, and holds
 * the opcode strings for the commands it knows. Dispatch is a chain of ordinal, case-sensitive
 * comparisons against uppercase G/S codes, so a lowercase reply opcode such as s001 falls through
 * to UnknownCommand.
 */
using selrodor.M400.Messages;
using System.Text;

namespace selrodor.M400.Messages.Base
{
    public abstract class M400CommandMessage : M400Message
    {

        public const string CommandOpcodeGetRawTemp = @"G003";

        public const string CommandOpcodeGetPhaseTboardComp = @"G000";

        public const string CommandOpcodeSetFactoryCal = @"S001";

        public const string CommandOpcodeGetFactoryCal = @"G002";

        public const string CommandOpcodeSetISMTimeReset = @"S011";

        public const string CommandOpcodeSetISMDataConst = @"S010";

        public const string CommandOpcodeSetMaxBoardTempReset = @"S014";

        public const string CommandOpcodeGetAoSettings = @"G049";

        public const string CommandOpcodeGetAoHold = @"G052";

        public const string CommandOpcodeSetAoHold = @"S052";

        public const string CommandOpcodeSetAoSettings = @"S049";

        public const string CommandOpcodeGetISMData = @"G124";

        protected M400CommandMessage(string opcode) : base(opcode)
        {
        }

        /// <summary>
        /// Decodes bytes 4..7 as ASCII and builds the matching subclass from the whole array. It
        /// needs at least 8 bytes, or Encoding.ASCII.GetString throws. It checks neither the magic
        /// bytes nor the CRC, which ValidateCommandMessage does. On a match errorCode keeps
        /// whatever value the caller passed in.
        /// </summary>
        public static M400CommandMessage ParseMessage(byte[] bytes, ref M400ComstatErrorCode errorCode)
        {

            var opcode = Encoding.ASCII.GetString(bytes, OffsetCommand, OpcodeLength);

            if (CommandOpcodeGetRawTemp.Equals(opcode))
            {
                return new GetRawTempCommandMessage(bytes);
            }
            else if (CommandOpcodeGetPhaseTboardComp.Equals(opcode))
            {
                return new GetPhaseTboardCompCommandMessage(bytes);
            }
            else if (CommandOpcodeSetFactoryCal.Equals(opcode))
            {
                return new SetFactoryCalCommandMessage(bytes);
            }
            else if (CommandOpcodeGetFactoryCal.Equals(opcode))
            {
                return new GetFactoryCalCommandMessage(bytes);
            }
            else if (CommandOpcodeSetISMTimeReset.Equals(opcode))
            {
                return new SetISMResetTimeCommandMessage(bytes);
            }
            else if (CommandOpcodeSetISMDataConst.Equals(opcode))
            {
                return new SetISMDataConstCommandMessage(bytes);
            }
            else if (CommandOpcodeSetMaxBoardTempReset.Equals(opcode))
            {
                return new SetMaxBoardTempResetCommandMessage(bytes);
            }
            else if (CommandOpcodeGetAoSettings.Equals(opcode))
            {
                return new GetAoSettingsCommandMessage(bytes);
            }
            else if (CommandOpcodeGetAoHold.Equals(opcode))
            {
                return new GetAoHoldCommandMessage(bytes);
            }
            else if (CommandOpcodeSetAoHold.Equals(opcode))
            {
                return new SetAoHoldCommandMessage(bytes);
            }
            else if (CommandOpcodeSetAoSettings.Equals(opcode))
            {
                return new SetAoSettingsCommandMessage(bytes);
            }
            else if (CommandOpcodeGetISMData.Equals(opcode))
            {
                return new GetISMDataCommandMessage(bytes);
            }

            // Only an unmatched opcode writes errorCode, and the null result is the only other
            // sign that no message was built.
            errorCode = M400ComstatErrorCode.UnknownCommand;
            return null;
        }
    }
}
