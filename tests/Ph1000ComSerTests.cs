using System;
using System.IO;
using Infrastructure.Services;
using PH1000.Services;
using PH1000.Stub;
using Xunit;

namespace PH1000.Tests
{
    /// <summary>
    /// The jobs against the stand-in device, linked as /dev/ttyUSB0 in the private /dev of
    /// stubs/run.sh. The tests share the one device and run one after another.
    /// </summary>
    public class Ph1000ComSerTests
    {
        private const string Port = "/dev/ttyUSB0";
        /// <summary>
        /// A static initializer runs once, before the class is first used, so the pty and its link
        /// exist before any test runs.
        /// </summary>
        private static readonly Ph1000Device Device = Start();

        public Ph1000ComSerTests()
        {
            // Registers left by an earlier test would otherwise show up; cleared ones read 0, so
            // every block still answers in full.
            Device.Registers.Clear();
            // Restores the units that a test removed, so each test starts with both the charger
            // and the inverter answering.
            Device.Units.UnionWith(new byte[] { 1, 5 });
        }

        private static Ph1000Device Start()
        {
            // ScanPort opens every listed port, and outside stubs/run.sh /dev/ttyS0 is the machine's console.
            if (File.Exists("/dev/ttyS0"))
            {
                throw new InvalidOperationException("Run the tests through stubs/run.sh");
            }
            var device = new Ph1000Device();
            device.Link(Port);
            return device;
        }

        [Fact]
        public void GenerateCrcbAppendsTheModbusCrcLowByteFirst()
        {
            // The CRC of these six bytes is 0xCDC5, which is sent low byte first as C5 CD.
            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0xC5, 0xCD }, StringOperater.Instance.GenerateCRCB("01 03 00 00 00 0A"));
        }

        [Fact]
        public void ScanPortReturnsThePortWhereTheInverterAnswers()
        {
            Assert.Equal(Port, Ph1000ComSer.ScanPort());
            // The charger still answers, so finding no port shows that the scan depends on unit 5.
            Device.Units.Remove(5);
            Assert.Null(Ph1000ComSer.ScanPort());
        }

        [Fact]
        public void GetPh1000ScalesTheRegistersOfEveryBlock()
        {
            Device.Set(5, 0x4E21, 3);
            Device.Set(5, 0x4E8A + 7, 250);
            Device.Set(5, 0x4EC1 + 5, 20);
            Device.Set(5, 0x4EC1 + 12, 5000);
            Device.Set(5, 0x4EC1 + 40, 2026, 12, 13, 0, 19, 30, 5);
            Device.Set(1, 0x3B61, 1);
            Device.Set(1, 0x3B61 + 5, 512, 0xFFF6);
            Device.Set(1, 0x3F5E + 9, 800);
            Device.Set(5, 0x6271, 99);
            Device.Set(5, 0x6271 + 44, 2, 100);
            Device.Set(5, 0x6271 + 60, 0x0005, 0x8000);
            Device.Set(5, 0x6271 + 64, 0x0002);
            Device.Set(5, 0x62F1, 15);

            var model = Ph1000ComSer.GetPh1000(Port);

            Assert.Equal("3", model.InvMachineType);
            Assert.Equal("25", model.InverterMaxDischargerCurrent);
            Assert.Equal("200", model.GridLVPSlowProtetionTime);
            Assert.Equal("50", model.FrequencyLowProtectionValue);
            Assert.Equal(new short[] { 2026, 12, 13, 19, 30, 5 }, new[] { model.Year, model.Month, model.Day, model.Hour, model.Minutes, model.Seconds });
            Assert.Equal(PH1000Parse.ChargerWorkstate[1], model.ChargerWorkstate);
            Assert.Equal("51.2 V", model.BatteryVoltage);
            Assert.Equal("-1 A", model.BatteryCurrent);
            Assert.Equal("800 W", model.PvPower);
            // 99 lies past the eight state texts, so the range message is shown instead.
            Assert.Equal("Value 99 Out of Range,", model.WorkState);
            Assert.Equal("2010 KWH", model.TotalRechargeEnergy);
            Assert.Equal("Inverter error 1 bit 0,Inverter error 1 bit 2,Inverter error 2 bit 15,", model.ErrorMessage);
            Assert.Equal("Inverter warning bit 1,", model.WarningMessage);
            Assert.Equal("1.5 KWH", model.DailySellEnergy);
        }

        [Fact]
        public void GetPh1000ThrowsWhenTheChargerDoesNotAnswer()
        {
            Device.Units.Remove(1);
            var error = Assert.Throws<Exception>(() => Ph1000ComSer.GetPh1000(Port));
            // With unit 1 silent, the first charger block fails: it needs 11 registers and reports
            // an empty length.
            Assert.Equal("Invalid data. part 1 length is ,require 11", error.Message);
        }

        [Fact]
        public void WriteCommandReturnsTheAnswerAndTheNextPollShowsTheValue()
        {
            // A function 6 answer echoes the first six bytes plus their CRC, so the answer equals
            // the command. The stored 1 at 0x4E8A shows up in the next reading.
            Assert.Equal("05064E8A00017F4C", Ph1000ComSer.WriteCommand(Port, "05 06 4E 8A 00 01 7F 4C"));
            Assert.Equal("1", Ph1000ComSer.GetPh1000(Port).InverterChargerFromGridEnable);
        }

        [Fact]
        public void WriteCommandReturnsItsMessages()
        {
            // An empty port name, an empty command and a unit the device ignores (7 is not in
            // Units) each return a message rather than throwing.
            Assert.Equal("Port  is disabled", Ph1000ComSer.WriteCommand("", "05 06 4E 8A 00 01"));
            Assert.Equal("command is null", Ph1000ComSer.WriteCommand(Port, ""));
            Assert.Equal("write command time out", Ph1000ComSer.WriteCommand(Port, "07 06 4E 8A 00 01 7E AE"));
        }
    }
}
