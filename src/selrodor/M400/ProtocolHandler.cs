using System;
using System.IO.Ports;

using selrodor.M400.Messages.Base;

namespace selrodor.M400
{
    /// <summary>
    /// Static helpers for both sides of the exchange: waiting for commands and answering them, or
    /// sending commands and reading replies.
    /// </summary>
    public static class ProtocolHandler
    {
        /// <summary>
        /// Blocks until a complete, framed command arrives. Read timeouts are swallowed, so this
        /// never returns on a silent port; it returns null when a complete buffer fails validation.
        /// </summary>
        public static M400CommandMessage WaitForCommand(SerialPort serialPort)
        {
            M400CommandMessage command = null;

            // Bytes accumulate here across reads until a complete message is recognised.
            byte[] buffer = new byte[2048];
            int recvCount = 0;

            while (true)
            {
                try
                {
                    // Each read appends after the bytes already received, so a message split
                    // across several reads is reassembled in order.
                    int count = serialPort.Read(buffer, recvCount, buffer.Length - recvCount);
                    if (count > 0)
                    {
                        // Only the received bytes are copied, so the frame check never sees the
                        // unused zero tail of the buffer.
                        byte[] msgBuffer = new byte[recvCount + count];
                        Array.Copy(buffer, msgBuffer, recvCount + count);
                        if (M400Message.CheckCommandBuffer(msgBuffer))
                        {
                            M400Message.M400ComstatErrorCode errorCode;
                            // When validation fails, command stays null and the loop still breaks,
                            // so the caller gets null rather than waiting for more data.
                            if (M400Message.ValidateCommandMessage(msgBuffer, out errorCode))
                            {
                                command = M400CommandMessage.ParseMessage(msgBuffer, ref errorCode);
                                // An unknown command is answered here and never reaches the
                                // caller.
                                if (errorCode == M400Message.M400ComstatErrorCode.UnknownCommand)
                                {
                                    // Send error response message back and then continue waiting for the command.
                                    SendMessage(serialPort, new M400ErrorResponseMessage(msgBuffer, errorCode));
                                    // Resetting the count discards the rejected message so the
                                    // next command starts at the beginning of the buffer.
                                    recvCount = 0;
                                    continue;
                                }
                            }
                            break;
                        }
                        else
                        {
                            // The buffer is not yet a complete command, so the bytes are kept and
                            // the next read appends to them, unless they fill the buffer or do not
                            // start with the command's magic pair: such bytes can never become a
                            // command, so they are dropped.
                            recvCount += count;
                            if (recvCount == buffer.Length || buffer[0] != M400Message.MagicByteSA || (recvCount > 1 && buffer[1] != M400Message.MagicByteDA))
                            {
                                recvCount = 0;
                            }
                        }
                    }
                }
                catch (TimeoutException)
                {
                    // do nothing
                }
            }

            return command;
        }

        /// <summary>
        /// Writes the command and blocks until a complete reply frame arrives. Returns null for a
        /// null command or a reply that fails validation; a read timeout propagates to the caller.
        /// </summary>
        public static M400ResponseMessage SendCommand(SerialPort serialPort, M400CommandMessage command)
        {
            M400ResponseMessage response = null;

            if (command != null)
            {
                // Write command to serial port.
                SendMessage(serialPort, command);

                // Read response from serial port.  Allocate buffer large enough to hold largest possible message.
                byte[] buffer = new byte[2048];
                int recvCount = 0;

                while (true)
                {
                    try
                    {
                        int count = serialPort.Read(buffer, recvCount, buffer.Length - recvCount);
                        if (count > 0)
                        {
                            byte[] msgBuffer = new byte[recvCount + count];
                            Array.Copy(buffer, msgBuffer, recvCount + count);
                            // A complete frame ends the wait whether or not it validates; a bad
                            // reply gives a null result instead of further reading.
                            if (M400Message.CheckResponseBuffer(msgBuffer))
                            {
                                if (M400Message.ValidateResponseMessage(msgBuffer))
                                {
                                    response = M400ResponseMessage.ParseMessage(msgBuffer);
                                }
                                break;
                            }
                            else
                            {
                                // The reply is partial, so the next read appends to the bytes
                                // already received, unless they fill the buffer or do not start
                                // with the reply's magic pair: such bytes are dropped.
                                recvCount += count;
                                if (recvCount == buffer.Length || buffer[0] != M400Message.MagicByteDA || (recvCount > 1 && buffer[1] != M400Message.MagicByteSA))
                                {
                                    recvCount = 0;
                                }
                            }
                        }
                    }
                    catch (TimeoutException)
                    {
                        throw;
                    }
                }
            }
            return response;
        }

        public static void SendResponse(SerialPort serialPort, M400ResponseMessage message)
        {
            SendMessage(serialPort, message);
        }

        /// <summary>
        /// Serializes the message and writes it in one call, so the frame goes out contiguously.
        /// </summary>
        private static void SendMessage(SerialPort serialPort, M400Message message)
        {   
            byte[] buf = message.GetBytes();
            serialPort.Write(buf, 0, buf.Length);
        }
    }
}
