/*
 * Frames and parses the datagrams that M400 command and response messages travel in. A datagram
 * has two magic bytes, a big-endian 16-bit length at offsets 2-3, four opcode bytes at 4-7, a
 * payload from offset 8 and a two-byte big-endian CRC. Responses add one status byte before the
 * CRC. A subclass builds its bytes in PrepareDatagramInternal by calling an Initialize method, the
 * Append methods and then the matching Finalize method; GetBytes runs this and copies the result
 * out, while parsing moves a separate read cursor that ResetDatagramParser puts at offset 8.
 */
using System;
using System.Collections.Generic;

namespace selrodor.M400.Messages.Base
{
    public abstract class M400Message
    {
        #region Enums

        /// <summary>
        /// The byte-backed enums number their members from 0 upward in declaration order, so
        /// inserting or reordering a member changes the byte value it stands for.
        /// </summary>
        public enum AoHoldModeType : byte
        {
            LastValidReading = 0x00,
            FixedCurrent,
            AlarmCurrent,
            Disable
        }

        public enum AoHoldTestType : byte
        {
            NormalModeActive = 0x00,
            HoldModeActive
        }

        public enum AoAlarmSelectorType : byte
        {
            AlarmCurrent22m = 0x00,
            AlarmCurrent3m6,
            System_Disabled
        }

        public enum AoSelectorType : byte
        {
            MA_4_20 = 0x00,
            MA_0_20,
            MA,
            NA_LOW,
            NA_HIGH,
            NA,
            NA0,
            NA250,
            NA20,
            NA5000,
            UA100,
            MA20,
            MA_4_20_H,
            Single_Low_Range_Oxygen,
            OxygenValue
        }

        /// <summary>
        /// O2 UnitCodeType
        /// </summary>
        public enum O2UnitCodeType : byte
        {
            /// <summary>
            /// O2 in % of air volume
            /// </summary>
            PercentAir = 0x00,

            /// <summary>
            /// O2 as % in O2 gas
            /// </summary>
            PercentO2,

            /// <summary>
            /// O2 in mg per litre
            /// </summary>
            mgPerLiter,

            /// <summary>
            /// O2 in ug per litre
            /// </summary>
            ugPerLiter,

            /// <summary>
            /// O2 in ppm
            /// </summary>
            ppm,

            /// <summary>
            /// O2 in ppb
            /// </summary>
            ppb,

            /// <summary>
            /// O2 in mBar
            /// </summary>
            mbar,

            /// <summary>
            /// O2 in ppmGas unit
            /// </summary>
            ppmGas,

            /// <summary>
            /// O2 in O2 gas
            /// </summary>
            PercentO2Gas
        }

        /// <summary>
        /// Sent as the status byte by FinalizeResponseDatagram. Apart from NoError, each value is a
        /// separate bit from 0x02 to 0x20, and all of them fit the single byte the cast keeps.
        /// </summary>
        public enum M400ComstatErrorCode
        {
            /// <summary>
            /// No error
            /// </summary>
            NoError = 0x00,

            /// <summary>
            /// CRC failure
            /// </summary>
            CrcError = 0x02,

            /// <summary>
            /// Communication timeout
            /// </summary>
            Timeout = 0x04,

            /// <summary>
            /// Unknown command
            /// </summary>
            UnknownCommand = 0x08,

            /// <summary>
            /// Wrong parameter count
            /// </summary>
            WrongParamCount = 0x10,

            /// <summary>
            /// Other error
            /// </summary>
            OtherError = 0x20
        }
        #endregion

        /// <summary>
        /// Commands start with MagicByteSA and then MagicByteDA, and responses use the reverse
        /// order, which is how the two validators tell them apart.
        /// </summary>
        public const byte MagicByteDA = 0x01;

        public const byte MagicByteSA = 0x03;

        public const int OpcodeLength = 4;

        public const int ComStatLength = 1;

        public const int CrcBytesLength = 2;

        public const int OffsetMessageLengthMSB = 2;

        public const int OffsetMessageLengthLSB = OffsetMessageLengthMSB + 1;

        public const int OffsetCommand = 4;

        public const int OffsetCommandByte0 = OffsetCommand;

        public const int OffsetCommandByte1 = OffsetCommand + 1;

        public const int OffsetCommandByte2 = OffsetCommand + 2;

        public const int OffsetCommandByte3 = OffsetCommand + 3;

        /// <summary>
        /// The length field leaves out these four bytes, so total size is the field plus 4. A
        /// command with no payload is 4 header, 4 opcode and 2 CRC bytes, so 10 bytes with a field
        /// of 6.
        /// </summary>
        public const int HeaderLength = 4;

        int _parserOffset;

        int _datagramOffset;

        byte[] _datagramBuffer;

        /// <summary>
        /// Stays -1 until a Finalize call sets it, and GetBytes returns null while it is not
        /// positive.
        /// </summary>
        int _datagramLength = -1;

        protected abstract void PrepareDatagramInternal();

        protected M400Message(string opcode)
        {
            Opcode = opcode;
        }

        public string Opcode { get; protected set; }

        /// <summary>
        /// Rebuilds the datagram from the current properties on every call. It returns a new array
        /// holding only the used part of the 2048-byte buffer, so a later rebuild leaves arrays
        /// already returned unchanged.
        /// </summary>
        public byte[] GetBytes()
        {
            PrepareDatagramInternal();
            if (_datagramBuffer != null && _datagramLength > 0)
            {
                var datagram = new byte[_datagramLength];
                Array.Copy(_datagramBuffer, datagram, _datagramLength);
                return datagram;
            }
            return null;
        }

        /// <summary>
        /// Checks, in order: at least 10 bytes, the command magic order, the CRC over offset 4 up
        /// to the last two bytes, and that the length field plus 4 equals the array length. Only a
        /// CRC mismatch gives CrcError; all other failures give OtherError.
        /// </summary>
        public static bool ValidateCommandMessage(byte[] bytes, out M400ComstatErrorCode errorCode)
        {
            if (bytes != null && bytes.Length >= 10)
            {
                errorCode = M400ComstatErrorCode.NoError;
                ushort crc;
                if (bytes[0] != MagicByteSA || bytes[1] != MagicByteDA)
                {
                    errorCode = M400ComstatErrorCode.OtherError;
                    return false;
                }
                crc = Crc16.Compute(bytes, OffsetCommand, bytes.Length - CrcBytesLength - OffsetCommand);
                if (crc != ((bytes[bytes.Length - CrcBytesLength] << 8) | bytes[bytes.Length - CrcBytesLength + 1]))
                {
                    errorCode = M400ComstatErrorCode.CrcError;
                    return false;
                }
                if ((((bytes[OffsetMessageLengthMSB] << 8) | bytes[OffsetMessageLengthLSB]) + HeaderLength) != bytes.Length)
                {
                    errorCode = M400ComstatErrorCode.OtherError;
                    return false;
                }
                return true;
            }
            errorCode = M400ComstatErrorCode.OtherError;
            return false;
        }

        /// <summary>
        /// Runs the command checks for a response instead: one more byte of minimum length for the
        /// status byte, the magic bytes in response order, and a plain bool with no error code.
        /// </summary>
        public static bool ValidateResponseMessage(byte[] bytes)
        {
            if (bytes != null && bytes.Length >= 10 + ComStatLength)
            {
                ushort crc;
                if (bytes[0] != MagicByteDA || bytes[1] != MagicByteSA)
                {
                    return false;
                }
                crc = Crc16.Compute(bytes, OffsetCommand, bytes.Length - CrcBytesLength - OffsetCommand);
                if (crc != ((bytes[bytes.Length - CrcBytesLength] << 8) | bytes[bytes.Length - CrcBytesLength + 1]))
                {
                    return false;
                }
                if ((((bytes[OffsetMessageLengthMSB] << 8) | bytes[OffsetMessageLengthLSB]) + HeaderLength) != bytes.Length)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tests only the length: for example, a field of 6 matches a 10-byte array. It ignores the
        /// magic bytes and the CRC.
        /// </summary>
        public static bool CheckCommandBuffer(byte[] buffer)
        {
            return buffer != null && buffer.Length >= 10 && ((((buffer[OffsetMessageLengthMSB] << 8) | buffer[OffsetMessageLengthLSB]) + HeaderLength) == buffer.Length);
        }

        public static bool CheckResponseBuffer(byte[] buffer)
        {
            return buffer != null && buffer.Length >= 10 + ComStatLength && ((((buffer[OffsetMessageLengthMSB] << 8) | buffer[OffsetMessageLengthLSB]) + HeaderLength) == buffer.Length);
        }


        /// <summary>
        /// Starts a fresh 2048-byte buffer with the response magic order and the opcode, and leaves
        /// the write cursor at offset 8. The length bytes stay zero until finalizing.
        /// </summary>
        protected void InitializeResponseDatagram()
        {
            _datagramLength = -1;
            _datagramBuffer = new byte[2048];
            _datagramBuffer[0] = MagicByteDA;
            _datagramBuffer[1] = MagicByteSA;
            // Opcode chars are truncated to one byte each, so only the first 4 characters are
            // used; a shorter opcode, such as an error reply's empty one, is padded with zero bytes.
            var opcode = Opcode.PadRight(OpcodeLength, '\0');
            _datagramBuffer[OffsetCommandByte0] = (byte)(opcode[0] & 0xff);
            _datagramBuffer[OffsetCommandByte1] = (byte)(opcode[1] & 0xff);
            _datagramBuffer[OffsetCommandByte2] = (byte)(opcode[2] & 0xff);
            _datagramBuffer[OffsetCommandByte3] = (byte)(opcode[3] & 0xff);
            _datagramOffset = OpcodeLength + HeaderLength;
        }

        /// <summary>
        /// Unlike the response version, the opcode is not padded here, so Opcode needs at least
        /// four characters or the indexing throws IndexOutOfRangeException.
        /// </summary>
        protected void InitializeCommandDatagram()
        {
            _datagramLength = -1;
            _datagramBuffer = new byte[2048];
            _datagramBuffer[0] = MagicByteSA;
            _datagramBuffer[1] = MagicByteDA;
            _datagramBuffer[OffsetCommandByte0] = (byte)(Opcode[0] & 0xff);
            _datagramBuffer[OffsetCommandByte1] = (byte)(Opcode[1] & 0xff);
            _datagramBuffer[OffsetCommandByte2] = (byte)(Opcode[2] & 0xff);
            _datagramBuffer[OffsetCommandByte3] = (byte)(Opcode[3] & 0xff);
            _datagramOffset = OpcodeLength + HeaderLength;
        }

        /// <summary>
        /// Appends the status byte, then the CRC over offsets 4 through that byte, then the length
        /// counted from offset 4 through the CRC. With no payload the status byte sits at 8, the
        /// CRC covers 5 bytes, and the result is 11 bytes with a length field of 7.
        /// </summary>
        protected void FinalizeResponseDatagram(M400ComstatErrorCode errorCode)
        {
            _datagramBuffer[_datagramOffset++] = (byte)errorCode;
            var dataLength = _datagramOffset - OffsetCommand;
            var crc = Crc16.Compute(_datagramBuffer, OffsetCommand, dataLength);
            _datagramBuffer[_datagramOffset++] = (byte)((crc >> 8) & 0xff);
            _datagramBuffer[_datagramOffset++] = (byte)(crc & 0xff);
            dataLength = _datagramOffset - OffsetCommand;
            _datagramBuffer[OffsetMessageLengthMSB] = (byte)((dataLength >> 8) & 0xff);
            _datagramBuffer[OffsetMessageLengthLSB] = (byte)(dataLength & 0xff);
            _datagramLength = _datagramOffset;
        }

        /// <summary>
        /// Must be the last build step. Bytes appended later fall outside both the CRC and
        /// _datagramLength.
        /// </summary>
        protected void FinalizeCommandDatagram()
        {
            var dataLength = _datagramOffset - OffsetCommand;
            var crc = Crc16.Compute(_datagramBuffer, OffsetCommand, dataLength);
            _datagramBuffer[_datagramOffset++] = (byte)((crc >> 8) & 0xff);
            _datagramBuffer[_datagramOffset++] = (byte)(crc & 0xff);
            dataLength = _datagramOffset - OffsetCommand;
            _datagramBuffer[OffsetMessageLengthMSB] = (byte)((dataLength >> 8) & 0xff);
            _datagramBuffer[OffsetMessageLengthLSB] = (byte)(dataLength & 0xff);
            _datagramLength = _datagramOffset;
        }

        /// <summary>
        /// The buffer is never grown, so writing past 2048 bytes throws IndexOutOfRangeException.
        /// </summary>
        protected void AppendByte(byte value)
        {
            _datagramBuffer[_datagramOffset++] = value;
        }

        /// <summary>
        /// A null array appends nothing. A length of 0 or less means the whole array; a positive
        /// length must not exceed value.Length.
        /// </summary>
        protected void AppendBytes(byte[] value, int length = -1)
        {
            if (value != null)
            {
                var dataLength = length > 0 ? length : value.Length;
                Array.Copy(value, 0, _datagramBuffer, _datagramOffset, dataLength);
                _datagramOffset += dataLength;
            }
        }

        protected void ResetDatagramParser()
        {
            // Offset 8 is the first byte after the opcode: payload in a command, the status byte
            // in a response.
            _parserOffset = OpcodeLength + HeaderLength;
        }

        protected byte ExtractByte(byte[] bytes)
        {
            // Past the end of the array it returns 0xff and leaves the cursor where it is.
            return _parserOffset < bytes.Length ? bytes[_parserOffset++] : (byte)0xff;
        }

        /// <summary>
        /// When the array ends first, the result is shorter than count, possibly empty. The cursor
        /// runs up to bytes.Length, so it does not stop before the CRC bytes.
        /// </summary>
        protected byte[] ExtractBytes(byte[] bytes, int count)
        {
            var arr = new List<byte>();
            while (_parserOffset < bytes.Length && count-- > 0)
            {
                arr.Add(bytes[_parserOffset++]);
            }
            return arr.ToArray();
        }
    }
}
