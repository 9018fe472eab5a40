/*
 * End-to-end tests of ProtocolHandler over a linked pair of pseudo-terminals created by socat, so
 * every read and write goes through the operating system's serial layer. Each test opens a new
 * SerialLink and runs the blocking side in a Task. It drives the other end either through
 * ProtocolHandler or by writing raw bytes and reading frames with SerialLink.ReadFrame. Tasks are
 * waited on with a ten-second limit, so a hang fails the test instead of stalling the run. The
 * socat program must be on the PATH.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using selrodor.M400.Messages;
using selrodor.M400.Messages.Base;
using Xunit;
using static selrodor.M400.Messages.Base.M400Message;

namespace selrodor.M400.Tests
{
    /// <summary>
    /// A linked pair of pseudo-terminals from socat stands in for the serial cable: Host is one end,
    /// Transmitter the other.
    /// </summary>
    sealed class SerialLink : IDisposable
    {
        /// <summary>
        /// A fresh temporary folder holds the two links that socat creates, and Dispose deletes it
        /// along with them.
        /// </summary>
        readonly DirectoryInfo _folder = Directory.CreateTempSubdirectory("m400-link");
        readonly Process _socat;

        public SerialLink()
        {
            var hostPath = Path.Combine(_folder.FullName, "host");
            var transmitterPath = Path.Combine(_folder.FullName, "transmitter");
            // raw and echo=0 pass bytes through unchanged and stop anything written from coming
            // back as echo, and link= gives each end a fixed path under the folder.
            _socat = Process.Start("socat", $"pty,raw,echo=0,link={hostPath} pty,raw,echo=0,link={transmitterPath}");
            // Polls up to 100 times at 50 ms, about 5 s in all, for both links to appear; if they
            // never do, the loop just ends and opening the port fails.
            for (var i = 0; i < 100 && !(File.Exists(hostPath) && File.Exists(transmitterPath)); i++)
            {
                Thread.Sleep(50);
            }
            Host = Open(hostPath);
            Transmitter = Open(transmitterPath);
        }

        public SerialPort Host { get; }

        public SerialPort Transmitter { get; }

        static SerialPort Open(string path)
        {
            // The 5 s timeouts make a missing byte raise TimeoutException from Read or Write
            // instead of blocking forever.
            var port = new SerialPort(path) { ReadTimeout = 5000, WriteTimeout = 5000 };
            port.Open();
            return port;
        }

        /// <summary>
        /// Keeps reading and appending until the predicate accepts everything received so far,
        /// because one Read may return only part of a frame. Any bytes that arrive beyond the frame
        /// in the same read are kept too, and a read timeout ends the loop by throwing.
        /// </summary>
        public static byte[] ReadFrame(SerialPort port, Func<byte[], bool> isComplete)
        {
            var received = Array.Empty<byte>();
            var buffer = new byte[2048];
            while (!isComplete(received))
            {
                var count = port.Read(buffer, 0, buffer.Length);
                received = received.Concat(buffer.Take(count)).ToArray();
            }
            return received;
        }

        /// <summary>
        /// The ports are closed before socat is killed, and the folder is deleted recursively so
        /// the links inside it go as well.
        /// </summary>
        public void Dispose()
        {
            Host.Close();
            Transmitter.Close();
            _socat.Kill();
            _socat.WaitForExit();
            _folder.Delete(true);
        }
    }

    public class ProtocolHandlerTests
    {
        /// <summary>
        /// Ten seconds is longer than the 5 s port timeouts, so a stuck read usually fails inside
        /// the task with its own exception before the wait runs out.
        /// </summary>
        static readonly TimeSpan Patience = TimeSpan.FromSeconds(10);

        static T Await<T>(Task<T> task)
        {
            // Wait returns false when the time limit passes; if the task failed, Result rethrows
            // its exception wrapped in an AggregateException.
            Assert.True(task.Wait(Patience), "no answer in time");
            return task.Result;
        }

        static void Write(SerialPort port, byte[] bytes) => port.Write(bytes, 0, bytes.Length);

        [Fact]
        public void HostCommand_IsAnsweredByTransmitter()
        {
            using var link = new SerialLink();
            var sent = new SetFactoryCalCommandMessage(1.5f, 2.5f, 3.5f, 4.5f, 5.5f, 6.5f, 7.5f, 8.5f, 9.5f, 1, 1013, 50, 35, 1000, 60, 12, "12/31/26".ToCharArray(), "23:59".ToCharArray());
            var reply = new GetFactoryCalResponseMessage(-1.5f, 2.5f, 3.5f, 4.5f, 5.5f, 6.5f, 7.5f, 8.5f, 9.5f, 1, 1013, 50, 35, 1000, 60, 12, "01/02/26".ToCharArray(), "08:15".ToCharArray(), M400ComstatErrorCode.Timeout);
            // The transmitter side starts before the host sends and returns the command it parsed,
            // so the test thread can compare it after both ends finish.
            var transmitter = Task.Run(() =>
            {
                var command = ProtocolHandler.WaitForCommand(link.Transmitter);
                ProtocolHandler.SendResponse(link.Transmitter, reply);
                return command;
            });

            // SendCommand also runs in a task, so a reply that never arrives fails Await rather
            // than blocking the test.
            var received = Await(Task.Run(() => ProtocolHandler.SendCommand(link.Host, sent)));

            MessageRoundTripTests.AssertSameFields(sent, Assert.IsType<SetFactoryCalCommandMessage>(Await(transmitter)));
            MessageRoundTripTests.AssertSameFields(reply, Assert.IsType<GetFactoryCalResponseMessage>(received));
        }

        [Fact]
        public void UnknownOpcode_IsAnsweredAndWaitingGoesOn()
        {
            using var link = new SerialLink();
            // A single WaitForCommand call is expected to answer the unknown frame by itself and
            // keep waiting, returning only for the GetAoHold command sent afterwards.
            var transmitter = Task.Run(() => ProtocolHandler.WaitForCommand(link.Transmitter));

            Write(link.Host, FramingTests.UnknownCommandFrame("X999"));
            var answer = SerialLink.ReadFrame(link.Host, CheckResponseBuffer);
            Assert.True(ValidateResponseMessage(answer));
            // The error reply is read as raw bytes and carries the opcode with a lowercase first
            // letter, followed by the UnknownCommand code.
            Assert.Equal("x999", Encoding.ASCII.GetString(answer, OffsetCommand, OpcodeLength));
            Assert.Equal((byte)M400ComstatErrorCode.UnknownCommand, answer[OffsetCommand + OpcodeLength]);

            Write(link.Host, new GetAoHoldCommandMessage().GetBytes());
            Assert.IsType<GetAoHoldCommandMessage>(Await(transmitter));
        }

        [Fact]
        public void BadCrc_GivesNullOnBothEnds()
        {
            using var link = new SerialLink();
            var badCommand = new SetAoHoldCommandMessage().GetBytes();
            badCommand[^1] ^= 0xFF;
            var transmitter = Task.Run(() => ProtocolHandler.WaitForCommand(link.Transmitter));
            Write(link.Host, badCommand);
            // A CRC failure makes WaitForCommand return null instead of waiting for the next
            // frame.
            Assert.Null(Await(transmitter));

            var host = Task.Run(() => ProtocolHandler.SendCommand(link.Host, new GetRawTempCommandMessage()));
            // The transmitter end reads and discards the command first, so the host's next read
            // sees only the corrupted reply.
            SerialLink.ReadFrame(link.Transmitter, CheckCommandBuffer);
            var badReply = new GetRawTempResponseMessage().GetBytes();
            badReply[^1] ^= 0xFF;
            Write(link.Transmitter, badReply);
            Assert.Null(Await(host));
        }

        [Fact]
        public void StrayBytes_AreDroppedAndTheNextFrameIsRead()
        {
            using var link = new SerialLink();
            var transmitter = Task.Run(() => ProtocolHandler.WaitForCommand(link.Transmitter));
            Write(link.Host, new byte[] { 0xAA });
            // The pause lets the stray byte arrive and be handled on its own before the real frame
            // follows it.
            Thread.Sleep(200);
            Write(link.Host, new GetAoHoldCommandMessage().GetBytes());
            Assert.IsType<GetAoHoldCommandMessage>(Await(transmitter));

            // A length field that runs past the buffer fills it; those bytes are dropped too.
            transmitter = Task.Run(() => ProtocolHandler.WaitForCommand(link.Transmitter));
            // 0xFF in the length field's high byte declares at least 0xFF00 bytes, which is 65280,
            // far more than the 2048 bytes actually sent.
            var overlong = new byte[2048];
            overlong[0] = MagicByteSA;
            overlong[1] = MagicByteDA;
            overlong[OffsetMessageLengthMSB] = 0xFF;
            Write(link.Host, overlong);
            Thread.Sleep(200);
            Write(link.Host, new GetAoHoldCommandMessage().GetBytes());
            Assert.IsType<GetAoHoldCommandMessage>(Await(transmitter));

            var host = Task.Run(() => ProtocolHandler.SendCommand(link.Host, new GetRawTempCommandMessage()));
            SerialLink.ReadFrame(link.Transmitter, CheckCommandBuffer);
            // The same stray-byte case is repeated on the host side, where a lone byte arrives
            // before the reply.
            Write(link.Transmitter, new byte[] { 0xAA });
            Thread.Sleep(200);
            Write(link.Transmitter, new GetRawTempResponseMessage().GetBytes());
            Assert.IsType<GetRawTempResponseMessage>(Await(host));
        }
    }
}
