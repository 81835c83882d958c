// Stand-in for the PH1000 device, which these machines do not have: a Modbus RTU slave on the
// master side of a pseudo-terminal, answering the charger (unit 1) and the inverter (unit 5) from
// its own holding registers. Tests use it in-process; as a program it takes the /dev name to link
// its pty to and a register file (stubs/registers.txt), and serves until it is stopped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace PH1000.Stub
{
    public class Ph1000Device
    {
        /// <summary>
        /// Holding registers by unit id and address; a register never set reads 0.
        /// </summary>
        public readonly Dictionary<(byte Unit, int Address), ushort> Registers = new Dictionary<(byte Unit, int Address), ushort>();
        /// <summary>
        /// The unit ids that answer; a frame for any other gets no answer, as on a bus.
        /// </summary>
        public readonly HashSet<byte> Units = new HashSet<byte> { 1, 5 };
        /// <summary>
        /// The device's line speed, termios B9600; a frame sent at another speed arrives garbled.
        /// </summary>
        private const int B9600 = 13;
        private readonly int _master;
        private readonly int _slave;

        public Ph1000Device()
        {
            if (openpty(out _master, out _slave, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) != 0)
            {
                throw new IOException("openpty failed");
            }
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            var device = new Ph1000Device();
            foreach (var line in File.ReadAllLines(args[1]))
            {
                // Each line: unit id, first address, then the values of the registers from there on.
                var words = line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 2)
                {
                    device.Set(byte.Parse(words[0]), int.Parse(words[1]), words.Skip(2).Select(int.Parse).ToArray());
                }
            }
            device.Link(args[0]);
            Console.WriteLine($"PH1000 stand-in on {args[0]}");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Links the pty under a /dev name, where it is listed as a serial port.
        /// </summary>
        public void Link(string devName)
        {
            if (symlink(Marshal.PtrToStringAnsi(ttyname(_slave)), devName) != 0)
            {
                throw new IOException($"Cannot link {devName}");
            }
        }

        /// <summary>
        /// Sets registers from address on; a negative value stands for its 16-bit two's complement.
        /// </summary>
        public void Set(byte unit, int address, params int[] values)
        {
            for (var i = 0; i < values.Length; i++)
            {
                Registers[(unit, address + i)] = (ushort)values[i];
            }
        }

        private void Serve()
        {
            var buffer = new byte[512];
            while (true)
            {
                // A read takes what one write sent, which stands for a frame ended by silence.
                var frame = buffer.Take(read(_master, buffer, (IntPtr)buffer.Length)).ToArray();
                // A serial port drops unread input when it closes; the pty keeps it, as this holds
                // the slave side open, so a new request drops what the last caller left.
                tcflush(_slave, 0);
                var answer = Answer(frame);
                if (answer == null)
                {
                    continue;
                }
                var crc = Crc(answer, answer.Length);
                answer = answer.Concat(new[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
                write(_master, answer, (IntPtr)answer.Length);
            }
        }

        private byte[] Answer(byte[] frame)
        {
            var n = frame.Length;
            var termios = new byte[64];
            if (n < 8 || tcgetattr(_slave, termios) != 0 || cfgetospeed(termios) != B9600 || Crc(frame, n - 2) != (frame[n - 2] | frame[n - 1] << 8) || !Units.Contains(frame[0]))
            {
                return null;
            }
            var unit = frame[0];
            var address = frame[2] << 8 | frame[3];
            var count = frame[4] << 8 | frame[5];
            switch (frame[1])
            {
                case 3 when count >= 1 && count <= 125:
                    return new[] { unit, frame[1], (byte)(count * 2) }.Concat(Enumerable.Range(address, count).SelectMany(a =>
                    {
                        Registers.TryGetValue((unit, a), out var value);
                        return new[] { (byte)(value >> 8), (byte)value };
                    })).ToArray();
                case 6:
                    Set(unit, address, count);
                    return frame.Take(6).ToArray();
                case 16 when n == 9 + count * 2 && frame[6] == count * 2:
                    Set(unit, address, Enumerable.Range(0, count).Select(i => frame[7 + i * 2] << 8 | frame[8 + i * 2]).ToArray());
                    return frame.Take(6).ToArray();
                case 3:
                case 16:
                    return new byte[] { unit, (byte)(frame[1] | 0x80), 3 };
                default:
                    return new byte[] { unit, (byte)(frame[1] | 0x80), 1 };
            }
        }

        private static int Crc(byte[] bytes, int length)
        {
            var crc = 0xFFFF;
            for (var i = 0; i < length; i++)
            {
                crc ^= bytes[i];
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) == 1 ? crc >> 1 ^ 0xA001 : crc >> 1;
                }
            }
            return crc;
        }

        [DllImport("libc")]
        private static extern int openpty(out int master, out int slave, IntPtr name, IntPtr termios, IntPtr size);

        [DllImport("libc")]
        private static extern IntPtr ttyname(int fd);

        [DllImport("libc")]
        private static extern int symlink(string target, string link);

        [DllImport("libc")]
        private static extern int read(int fd, byte[] buffer, IntPtr count);

        [DllImport("libc")]
        private static extern int write(int fd, byte[] buffer, IntPtr count);

        [DllImport("libc")]
        private static extern int tcflush(int fd, int queue);

        [DllImport("libc")]
        private static extern int tcgetattr(int fd, byte[] termios);

        [DllImport("libc")]
        private static extern int cfgetospeed(byte[] termios);
    }
}
