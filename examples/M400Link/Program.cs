// Example: both ends of the M400 link over two connected serial ports, such as a socat
// pseudo-terminal pair. A background thread plays the transmitter and answers each command; the
// main thread is the host and sends each of the twelve commands.
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using selrodor.M400.Messages;
using selrodor.M400.Messages.Base;

namespace selrodor.M400.Examples
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: M400Link HOST_PORT TRANSMITTER_PORT");
                return;
            }
            // Only the host side gets a read timeout. The transmitter port keeps SerialPort's
            // infinite default, so its loop blocks until a command arrives.
            var host = new SerialPort(args[0]) { ReadTimeout = 5000 };
            var transmitter = new SerialPort(args[1]);
            host.Open();
            transmitter.Open();
            // The transmitter loop never exits, so the thread is a background thread; the process
            // ends once Main returns after the last reply.
            new Thread(() => RunTransmitter(transmitter)) { IsBackground = true }.Start();

            M400CommandMessage[] commands =
            {
                new GetRawTempCommandMessage(), new GetPhaseTboardCompCommandMessage(),
                new SetFactoryCalCommandMessage(), new GetFactoryCalCommandMessage(),
                new SetISMResetTimeCommandMessage(), new SetISMDataConstCommandMessage(),
                new SetMaxBoardTempResetCommandMessage(), new GetAoSettingsCommandMessage(),
                new GetAoHoldCommandMessage(), new SetAoHoldCommandMessage(),
                new SetAoSettingsCommandMessage(), new GetISMDataCommandMessage()
            };
            foreach (var command in commands)
            {
                var reply = ProtocolHandler.SendCommand(host, command);
                Console.WriteLine($"host got {reply.Opcode} {reply.ErrorCode} {Fields(reply)}");
            }
        }

        static void RunTransmitter(SerialPort port)
        {
            while (true)
            {
                var command = ProtocolHandler.WaitForCommand(port);
                // WaitForCommand gives null for a frame it cannot accept, such as one with a bad
                // CRC. The transmitter answers nothing and keeps waiting.
                if (command == null)
                {
                    continue;
                }
                Console.WriteLine($"transmitter got {command.Opcode} {Fields(command)}");
                // Each command gets a default-built reply of its matching type. The discard arm
                // covers GetISMData, the only one of the twelve left.
                M400ResponseMessage reply = command switch
                {
                    GetRawTempCommandMessage => new GetRawTempResponseMessage(),
                    GetPhaseTboardCompCommandMessage => new GetPhaseTboardCompResponseMessage(),
                    SetFactoryCalCommandMessage => new SetFactoryCalResponseMessage(),
                    GetFactoryCalCommandMessage => new GetFactoryCalResponseMessage(),
                    SetISMResetTimeCommandMessage => new SetISMTimeResetResponseMessage(),
                    SetISMDataConstCommandMessage => new SetISMDataConstResponseMessage(),
                    SetMaxBoardTempResetCommandMessage => new SetMaxBoardTempResetResponseMessage(),
                    GetAoSettingsCommandMessage => new GetAoSettingsResponseMessage(),
                    GetAoHoldCommandMessage => new GetAoHoldResponseMessage(),
                    SetAoHoldCommandMessage => new SetAoHoldResponseMessage(),
                    SetAoSettingsCommandMessage => new SetAoSettingsResponseMessage(),
                    _ => new GetISMDataResponseMessage()
                };
                ProtocolHandler.SendResponse(port, reply);
            }
        }

        static string Fields(M400Message message)
        {
            // Opcode and ErrorCode are printed separately, so they are left out here. char[]
            // fields become strings; otherwise they would print as the array type name.
            return string.Join(", ", message.GetType().GetProperties()
                .Where(p => p.Name != "Opcode" && p.Name != "ErrorCode")
                .Select(p => $"{p.Name}={(p.GetValue(message) is char[] text ? new string(text) : p.GetValue(message))}"));
        }
    }
}
