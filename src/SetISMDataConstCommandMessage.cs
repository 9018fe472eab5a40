/*
 * Holds the S010 command's fixed-width character fields and two sensor-type bytes, and turns them
 * into datagram bytes and back in one shared order.
 */
using selrodor.M400.Messages.Base;
using System.Linq;

namespace selrodor.M400.Messages
{
    public class SetISMDataConstCommandMessage : M400CommandMessage
    {
        public SetISMDataConstCommandMessage(byte[] bytes) : base(@"S010")
        {
            ParseInternal(bytes);
        }

        /// <summary>
        /// Each default array has the width ParseInternal reads: 13, 7, 7, 4, 8 and 8 characters.
        /// With the two sensor bytes this gives a 49-byte payload, a 59-byte datagram and a length
        /// field of 55.
        /// </summary>
        public SetISMDataConstCommandMessage() : this(@"InPro6860i   ".ToCharArray(), @"-------".ToCharArray(), @"0000000".ToCharArray(), @"x.xx".ToCharArray(), @"00000000".ToCharArray(), @"30014100".ToCharArray(), 3, 5)
        {
        }

        public SetISMDataConstCommandMessage(char[] model,
                                       char[] serialNr,
                                       char[] serialShaftNr,
                                       char[] hwVer,
                                       char[] orderNr,
                                       char[] articleNr,
                                       byte sensorTypePrimary,
                                       byte sensorTypeSecondary) :
            base("S010")
        {
            Model = model;
            SerialNr = serialNr;
            SerialShaftNr = serialShaftNr;
            HWver = hwVer;
            OrderNr = orderNr;
            ArticleNr = articleNr;
            SensorTypePrimary = sensorTypePrimary;
            SensorTypeSecondary = sensorTypeSecondary;
        }

        public char[] Model { get; set; }

        public char[] SerialNr { get; set; }

        public char[] SerialShaftNr { get; set; }

        public char[] HWver { get; set; }

        public char[] OrderNr { get; set; }

        public char[] ArticleNr { get; set; }

        public byte SensorTypePrimary { get; set; }

        public byte SensorTypeSecondary { get; set; }

        /// <summary>
        /// Writes the arrays as they are, low byte of each char, with no padding or trimming. An
        /// array of the wrong length moves the sensor bytes away from where ParseInternal looks,
        /// and a null array makes Select throw.
        /// </summary>
        protected override void PrepareDatagramInternal()
        {
            InitializeCommandDatagram();
            AppendBytes(Model.Select(p => (byte)p).ToArray());
            AppendBytes(SerialNr.Select(p => (byte)p).ToArray());
            AppendBytes(SerialShaftNr.Select(p => (byte)p).ToArray());
            AppendBytes(HWver.Select(p => (byte)p).ToArray());
            AppendBytes(OrderNr.Select(p => (byte)p).ToArray());
            AppendBytes(ArticleNr.Select(p => (byte)p).ToArray());
            AppendByte(SensorTypePrimary);
            AppendByte(SensorTypeSecondary);
            FinalizeCommandDatagram();
        }

        /// <summary>
        /// Reads fixed widths from offset 8: Model 8-20, SerialNr 21-27, SerialShaftNr 28-34, HWver
        /// 35-38, OrderNr 39-46, ArticleNr 47-54, then the sensor bytes at 55 and 56. Short input
        /// gives shorter arrays and 0xff for the sensor bytes.
        /// </summary>
        protected void ParseInternal(byte[] bytes)
        {
            ResetDatagramParser();
            Model = ExtractBytes(bytes, 13).Select(p => (char)p).ToArray();
            SerialNr = ExtractBytes(bytes, 7).Select(p => (char)p).ToArray();
            SerialShaftNr = ExtractBytes(bytes, 7).Select(p => (char)p).ToArray();
            HWver = ExtractBytes(bytes, 4).Select(p => (char)p).ToArray();
            OrderNr = ExtractBytes(bytes, 8).Select(p => (char)p).ToArray();
            ArticleNr = ExtractBytes(bytes, 8).Select(p => (char)p).ToArray();
            SensorTypePrimary = ExtractByte(bytes);
            SensorTypeSecondary = ExtractByte(bytes);
        }
    }
}
