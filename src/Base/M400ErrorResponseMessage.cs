using System.Text;

namespace selrodor.M400.Messages.Base
{
    /// <summary>
    /// Comstat-only reply for a command that could not be handled. The opcode is derived from the
    /// failing command where possible.
    /// </summary>
    public class M400ErrorResponseMessage : M400ResponseMessage
    {
        public M400ErrorResponseMessage(byte[] bytes, M400ComstatErrorCode errorCode) : this(string.Empty, errorCode)
        {
            // Bytes 4..7 hold the opcode. With null or 8 bytes or fewer the opcode stays empty, and
            // the reply carries zero bytes in its place.
            if (bytes != null && bytes.Length > OffsetCommand + OpcodeLength)
            {
                var opcode = Encoding.ASCII.GetString(bytes, OffsetCommand, OpcodeLength);
                // Response opcodes are the command opcode with a lower-case first letter, e.g.
                // "S001" becomes "s001".
                Opcode = char.ToLower(opcode[0]) + opcode.Substring(1);
            }
        }

        public M400ErrorResponseMessage(string opcode, M400ComstatErrorCode errorCode) : base(opcode, errorCode)
        {
        }

        protected override void PrepareDatagramInternal()
        {
            InitializeResponseDatagram();
            FinalizeResponseDatagram(ErrorCode);
        }
    }
}
