/*
 * Polls a solar charger and inverter over a serial port, and sends raw hex commands to them.
 * ScanPort finds the first port whose device answers a probe frame. GetPh1000 opens that port and
 * sends a fixed series of request frames through GetPartArr, which waits for a reply of the
 * expected size and splits it into hex value strings. Those strings are then scaled into a
 * Ph1000Model. WriteCommand sends a hex frame built by the caller and returns the reply as hex
 * text. Each method opens and disposes its own port at 9600 baud, and the shared _readAll flag
 * decides whether GetPh1000 also reads parts 4 to 6.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using Infrastructure.Services;
using Model;

namespace PH1000.Services
{
    public static class Ph1000ComSer
    {
        /// <summary>
        /// Device addresses placed as the first byte of each request frame. The frames below are
        /// built from these once, when the class initializes, because field initializers run in
        /// textual order. Assigning a new address later leaves the frames unchanged.
        /// </summary>
        internal static int ChargerId = 1;
        internal static int InverterId = 5;
        /// <summary>
        /// The probe uses the same request text as Bytes4, so it asks the inverter address for six
        /// values. GenerateCRCB turns the hex text into the bytes that are sent.
        /// </summary>
        private static readonly byte[] ScanBytes = StringOperater.Instance.GenerateCRCB($"{InverterId:X2} 03 4E 21 00 06");
        /// <summary>
        /// In each frame the last hex pair matches the dataLength that GetPh1000 passes to
        /// GetPartArr for that frame, for example 0B = 11 here and 42 = 66 for Bytes7.
        /// </summary>
        private static readonly byte[] Bytes1 = StringOperater.Instance.GenerateCRCB($"{ChargerId:X2} 03 27 75 00 0B");
        private static readonly byte[] Bytes2 = StringOperater.Instance.GenerateCRCB($"{ChargerId:X2} 03 3B 61 00 09");
        private static readonly byte[] Bytes3 = StringOperater.Instance.GenerateCRCB($"{ChargerId:X2} 03 3F 5E 00 0A");
        private static readonly byte[] Bytes4 = StringOperater.Instance.GenerateCRCB($"{InverterId:X2} 03 4E 21 00 06");
        private static readonly byte[] Bytes5 = StringOperater.Instance.GenerateCRCB($"{InverterId:X2} 03 4E 8A 00 23");
        private static readonly byte[] Bytes6 = StringOperater.Instance.GenerateCRCB($"{InverterId:X2} 03 4E C1 00 2F");
        private static readonly byte[] Bytes7 = StringOperater.Instance.GenerateCRCB($"{InverterId:X2} 03 62 71 00 42");
        private static readonly byte[] Bytes8 = StringOperater.Instance.GenerateCRCB($"{InverterId:X2} 03 62 F1 00 04");
        /// <summary>
        /// When true, GetPh1000 also reads parts 4, 5 and 6. WriteCommand sets it after a command
        /// gets a reply, so the next poll rereads those blocks.
        /// </summary>
        private static bool _readAll = true;
        #region Scan Port

        /// <summary>
        /// Returns the name of the first port that gives any reply within about 200 ms. It returns
        /// null when there are no ports or none reply. It also returns null when any port throws,
        /// for example one that fails to open, and that ends the whole scan at once.
        /// </summary>
        public static string ScanPort()
        {
            try
            {
                var serialPortNames = SerialPort.GetPortNames();
                if (!serialPortNames.Any())
                {
                    return null;
                }
                foreach (var portName in serialPortNames)
                {
                    using (var sp = new SerialPort(portName, 9600) { RtsEnable = true })
                    {
                        if (!sp.IsOpen)
                            sp.Open();

                        sp.Write(ScanBytes, 0, ScanBytes.Length);

                        Thread.Sleep(200);

                        // Only the presence of bytes is checked, not their content, and the reply
                        // is never read.
                        if (sp.BytesToRead == 0)
                            continue;
                        return portName;
                    }
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion
        #region com oper

        /// <summary>
        /// Sends the requests in a fixed order on one open port and fills a new model. Any block
        /// whose reply has the wrong size throws, so no partly filled model is returned. The port
        /// is disposed on both the success path and the error path.
        /// </summary>
        public static Ph1000Model GetPh1000(string portName)
        {
            using (var sp = new SerialPort(portName, 9600) { RtsEnable = true })
            {
                if (!sp.IsOpen)
                    sp.Open();

                #region part 1
                // GetPartArr returns null on timeout, and that case is reported through the same
                // length check as a wrong split.
                var parts1 = GetPartArr(sp, Bytes1, 11);
                if (parts1 == null || parts1.Length != 11)
                {
                    throw new Exception($"Invalid data. part 1 length is {parts1?.Length},require 11");
                }
                #endregion
                var ph1000Model = new Ph1000Model();

                if (_readAll)
                {
                    #region part 4 only display and set when power on

                    var parts4 = GetPartArr(sp, Bytes4, 6);
                    if (parts4 == null || parts4.Length != 6)
                    {
                        throw new Exception($"Invalid data. part 4 length is {parts4?.Length},require 6");
                    }
                    // Each value is a hex string parsed as a signed 16-bit number, so 000A gives
                    // 10, and values from 8000 up come out negative.
                    ph1000Model.InvMachineType = Convert.ToInt16(parts4[0], 16).ToString();
                    ph1000Model.InvMachineInfo = Convert.ToInt16(parts4[1], 16).ToString();
                    ph1000Model.InvMachineStartDate = Convert.ToInt16(parts4[2], 16).ToString();
                    ph1000Model.InvHardwareVersion = Convert.ToInt16(parts4[3], 16).ToString();
                    ph1000Model.InvSoftwareVersion = Convert.ToInt16(parts4[4], 16).ToString();
                    ph1000Model.InvProductedSerial = Convert.ToInt16(parts4[5], 16).ToString();

                    #endregion

                    #region part 5

                    var parts5 = GetPartArr(sp, Bytes5, 35);
                    if (parts5 == null || parts5.Length != 35)
                    {
                        throw new Exception($"Invalid data. part 5 length is {parts5?.Length},require 35");
                    }

                    ph1000Model.InverterChargerFromGridEnable = Convert.ToInt16(parts5[0], 16).ToString();
                    ph1000Model.InverterDischargerToGridEnable = Convert.ToInt16(parts5[2], 16).ToString();
                    // Scaled by 0.1, so a raw 01F4 (500) becomes 50. The invariant culture keeps a
                    // dot as the decimal separator whatever the machine locale is.
                    ph1000Model.InverterMaxDischargerCurrent = (Convert.ToInt16(parts5[7], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                    ph1000Model.InverterMaxChargerCurrent = (Convert.ToInt16(parts5[8], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                    ph1000Model.ChargerStartTimeH = Convert.ToInt16(parts5[27], 16).ToString();
                    ph1000Model.ChargerStartTimeM = Convert.ToInt16(parts5[28], 16).ToString();
                    ph1000Model.ChargerEndTimeH = Convert.ToInt16(parts5[29], 16).ToString();
                    ph1000Model.ChargerEndTimeM = Convert.ToInt16(parts5[30], 16).ToString();
                    ph1000Model.DischargerStartTimeH = Convert.ToInt16(parts5[31], 16).ToString();
                    ph1000Model.DischargerStartTimeM = Convert.ToInt16(parts5[32], 16).ToString();
                    ph1000Model.DischargerEndTimeH = Convert.ToInt16(parts5[33], 16).ToString();
                    ph1000Model.DischargerEndTimeM = Convert.ToInt16(parts5[34], 16).ToString();

                    #endregion

                    #region part 6 disply only

                    var parts6 = GetPartArr(sp, Bytes6, 47);
                    if (parts6 == null || parts6.Length != 47)
                    {
                        throw new Exception($"Invalid data. part 6 length is {parts6?.Length},require 47");
                    }

                    ph1000Model.GridtieSafetyType = Convert.ToInt16(parts6[0], 16).ToString();
                    ph1000Model.GridLVPSlowProtetionValue = (Convert.ToInt16(parts6[4], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                    // Protection times are multiplied by 10, so a raw 0032 (50) gives 500.
                    ph1000Model.GridLVPSlowProtetionTime = (Convert.ToInt16(parts6[5], 16) * 10).ToString();
                    ph1000Model.GridOVPSlowProtetionValue = (Convert.ToInt16(parts6[6], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                    ph1000Model.GridOVPSlowProtetionTime = (Convert.ToInt16(parts6[7], 16) * 10).ToString();
                    ph1000Model.GridLVPFastProtetionValue = (Convert.ToInt16(parts6[8], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                    ph1000Model.GridLVPFastProtetionTime = (Convert.ToInt16(parts6[9], 16) * 10).ToString();
                    ph1000Model.GridOVPFastProtetionValue = (Convert.ToInt16(parts6[10], 16) * 0.1).ToString(CultureInfo.InvariantCulture);
                    ph1000Model.GridOVPFastProtetionTime = (Convert.ToInt16(parts6[11], 16) * 10).ToString();
                    // Frequencies use a 0.01 step, so 1388 (5000) gives 50.
                    ph1000Model.FrequencyLowProtectionValue = (Convert.ToInt16(parts6[12], 16) * 0.01).ToString(CultureInfo.InvariantCulture);
                    ph1000Model.FrequencylowProtectionTime = (Convert.ToInt16(parts6[13], 16) * 10).ToString();
                    ph1000Model.FrequencyHighProtectionValue = (Convert.ToInt16(parts6[14], 16) * 0.01).ToString(CultureInfo.InvariantCulture);
                    ph1000Model.FrequencyHighProtectionTime = (Convert.ToInt16(parts6[15], 16) * 10).ToString();
                    ph1000Model.ReconectTime = Convert.ToInt16(parts6[22], 16).ToString();

                    ph1000Model.Q_UCharacteristicCurveStartPoint =
                    (Convert.ToInt16(parts6[24], 16) * 0.01).ToString(CultureInfo.InvariantCulture);

                    ph1000Model.PF_PCharacteristicCurvePowerPoint =
                       Convert.ToInt16(parts6[25], 16).ToString();

                    ph1000Model.PF_PCharacteristicCurveVoltPoint =
                   (Convert.ToInt16(parts6[26], 16) * 0.1).ToString(CultureInfo.InvariantCulture);

                    ph1000Model.PowerRecoverSpeed = Convert.ToInt16(parts6[27], 16).ToString();
                    ph1000Model.OutputQMode = Convert.ToInt16(parts6[30], 16).ToString();
                    ph1000Model.ActivePowerSetting = Convert.ToInt16(parts6[31], 16).ToString();
                    ph1000Model.ReactivePowerSetting = Convert.ToInt16(parts6[32], 16).ToString();

                    // The clock fields are stored as numbers, not text, and index 43 is skipped
                    // between the day and the hour.
                    ph1000Model.Year = Convert.ToInt16(parts6[40], 16);
                    ph1000Model.Month = Convert.ToInt16(parts6[41], 16);
                    ph1000Model.Day = Convert.ToInt16(parts6[42], 16);
                    ph1000Model.Hour = Convert.ToInt16(parts6[44], 16);
                    ph1000Model.Minutes = Convert.ToInt16(parts6[45], 16);
                    ph1000Model.Seconds = Convert.ToInt16(parts6[46], 16);
                    #endregion
                }

                #region part 2

                var parts2 = GetPartArr(sp, Bytes2, 9);
                if (parts2 == null || parts2.Length != 9)
                {
                    throw new Exception($"Invalid data.part 2 length is {parts2?.Length},require 9");
                }
                var wordState = Convert.ToInt16(parts2[0], 16);
                // The state number indexes a text table. A value equal to or above the table
                // length is reported as an Out of Range text.
                ph1000Model.ChargerWorkstate = wordState < PH1000Parse.ChargerWorkstate.Length
                    ? PH1000Parse.ChargerWorkstate[wordState]
                    : $"Value {wordState} Out of Range,";

                // Live readings get their unit appended directly, so the model holds display text
                // such as "52.3 V".
                ph1000Model.BatteryVoltage = (Convert.ToInt16(parts2[5], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " V";
                ph1000Model.BatteryCurrent = (Convert.ToInt16(parts2[6], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " A";
                ph1000Model.BatteryPower = Convert.ToInt16(parts2[7], 16) + " W";
                ph1000Model.ChargerTemperature = Convert.ToInt16(parts2[8], 16) + " ℃";

                #endregion

                #region part3

                var parts3 = GetPartArr(sp, Bytes3, 10);
                if (parts3 == null || parts3.Length != 10)
                {
                    throw new Exception($"Invalid data. part 3 length is {parts3?.Length},require 10");
                }

                ph1000Model.PV1Voltage = (Convert.ToInt16(parts3[0], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " V";
                ph1000Model.PV1Current = (Convert.ToInt16(parts3[1], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " A";
                ph1000Model.PV1Power = Convert.ToInt16(parts3[2], 16) + " W";
                ph1000Model.PV2Voltage = (Convert.ToInt16(parts3[3], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " V";
                ph1000Model.PV2Current = (Convert.ToInt16(parts3[4], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " A";
                ph1000Model.PV2Power = Convert.ToInt16(parts3[5], 16) + " W";
                // PvPower comes from the tenth value, and indexes 6 to 8 are not read.
                ph1000Model.PvPower = Convert.ToInt16(parts3[9], 16) + " W";
                #endregion

                #region part 7 

                var parts7 = GetPartArr(sp, Bytes7, 66);
                if (parts7 == null || parts7.Length != 66)
                {
                    throw new Exception($"Invalid data. part 7 length is {parts7?.Length},require 66");
                }

                var wordState7 = Convert.ToInt16(parts7[0], 16);
                ph1000Model.WorkState = wordState7 < PH1000Parse.WorkState.Length
                    ? PH1000Parse.WorkState[wordState7]
                    : $"Value {wordState7} Out of Range,";

                ph1000Model.InverterVoltage = (Convert.ToInt16(parts7[5], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " V";
                ph1000Model.GridVoltage = (Convert.ToInt16(parts7[6], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " V";
                ph1000Model.GridCurrent = (Convert.ToInt16(parts7[8], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " A";
                ph1000Model.InverterCurrent = (Convert.ToInt16(parts7[9], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " A";
                ph1000Model.LoadCurrent = (Convert.ToInt16(parts7[11], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " A";
                ph1000Model.GridPower = Convert.ToInt16(parts7[13], 16) + " W";
                ph1000Model.LoadPower = Convert.ToInt16(parts7[14], 16) + " W";
                ph1000Model.GridFrequency = (Convert.ToInt16(parts7[25], 16) * 0.01).ToString(CultureInfo.InvariantCulture) + " Hz";

                ph1000Model.InverterTemperature = Convert.ToInt16(parts7[32], 16) + " ℃";

                // Each energy total joins two values, the first counted in thousands and the
                // second in tenths. For example, 0002 and 0032 (50) give 2000 + 5 = 2005 KWH.
                ph1000Model.TotalRechargeEnergy = (Convert.ToInt16(parts7[44], 16) * 1000 + Convert.ToInt16(parts7[45], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " KWH";
                ph1000Model.TotalDischargeEnergy = (Convert.ToInt16(parts7[46], 16) * 1000 + Convert.ToInt16(parts7[47], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " KWH";

                ph1000Model.TotalSellEnergy = (Convert.ToInt16(parts7[50], 16) * 1000 + Convert.ToInt16(parts7[51], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " KWH";
                ph1000Model.TotalGenerateEnergy = (Convert.ToInt16(parts7[56], 16) * 1000 + Convert.ToInt16(parts7[57], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " KWH";

                // Each error register is decoded against its own bit table, and their texts are
                // joined in register order.
                ph1000Model.ErrorMessage = StringOperater.Instance.AnalyBitMessage(parts7[60], PH1000Parse.InvErrorMessage1) + StringOperater.Instance.AnalyBitMessage(parts7[61], PH1000Parse.InvErrorMessage2);
                // Warnings are decoded from the value at index 64 alone.
                ph1000Model.WarningMessage = StringOperater.Instance.AnalyBitMessage(parts7[64], PH1000Parse.InvWarningMessage1);

                #endregion

                #region part8
                var parts8 = GetPartArr(sp, Bytes8, 4);
                if (parts8 == null || parts8.Length != 4)
                {
                    throw new Exception($"Invalid data. part 8 length is {parts8?.Length},require 4");
                }

                // Daily energies use a 0.1 KWH step, so 0019 (25) gives 2.5 KWH.
                ph1000Model.DailySellEnergy = (Convert.ToInt16(parts8[0], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " KWH";
                ph1000Model.DailyGenerateEnergy = (Convert.ToInt16(parts8[1], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " KWH";

                ph1000Model.DailyRechargeEnergy = (Convert.ToInt16(parts8[2], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " KWH";
                ph1000Model.DailyDischargeEnergy = (Convert.ToInt16(parts8[3], 16) * 0.1).ToString(CultureInfo.InvariantCulture) + " KWH";
                #endregion

                return ph1000Model;
            }
        }
        /// <summary>
        /// Get an part of return info
        /// </summary>
        /// <param name="sp"></param>
        /// <param name="bytes"></param>
        /// <param name="dataLength">the part lenth of original data</param>
        /// <param name="maxloopCount"></param>
        /// <returns></returns>
        private static string[] GetPartArr(SerialPort sp, byte[] bytes, int dataLength, int maxloopCount = 20)
        {
            // Sends the frame, then polls every 100 ms, up to maxloopCount times (about 2 s at the
            // default 20), until exactly dataLength*2+5 bytes are waiting. That is two bytes per
            // value plus five more, so 11 values expect 27. A reply whose final size is any other
            // count, longer or shorter, never matches and yields null.
            sp.Write(bytes, 0, bytes.Length);
            var i = 0;
            while (sp.BytesToRead != dataLength * 2 + 5)
            {
                if (i >= maxloopCount)
                {
                    return null;
                }
                Thread.Sleep(100);
                i++;
            }
            //read serial port data

            var result = new byte[sp.BytesToRead];
            // The buffer is sized from the count that matched before this extra 100 ms wait, so
            // only that many bytes are read.
            Thread.Sleep(100);
            sp.Read(result, 0, result.Length);
            // The helper receives the value count and returns the string array whose length each
            // caller checks.
            return StringOperater.Instance.OriginalBytesToDataArray(result, dataLength);
        }
        #endregion
        #region command
        /// <summary>
        /// Sends a hex command text and returns the reply as uppercase hex, or a message text on
        /// failure. It catches every exception, so callers must tell a reply from an error message
        /// by its content.
        /// </summary>
        public static string WriteCommand(string portName, string command)
        {
            try
            {
                // An empty or null port name or command returns before any port is opened.
                if (string.IsNullOrEmpty(portName))
                {
                    return $"Port {portName} is disabled";
                }
                if (string.IsNullOrEmpty(command))
                {
                    return "command is null";
                }
                // Commands go out at the 9600 baud used for polling.
                using (var sp = new SerialPort(portName, 9600) { RtsEnable = true })
                {
                    if (!sp.IsOpen)
                    {
                        sp.Open();
                    }

                    // The command must be hex text, because StrToHexByte turns it into the bytes
                    // that are written.
                    var bcommand = StringOperater.Instance.StrToHexByte(command);
                    sp.Write(bcommand, 0, bcommand.Length);

                    // After a 200 ms pause, this polls up to 11 more times at 100 ms (about 1.3 s
                    // in all) for the first byte. Whatever has arrived by then is read as the
                    // whole reply.
                    Thread.Sleep(200);
                    var i = 0;
                    while (sp.BytesToRead == 0)
                    {
                        if (i > 10)
                        {
                            return "write command time out";
                        }
                        Thread.Sleep(100);
                        i++;
                    }

                    //read serial port data
                    var count = sp.BytesToRead;
                    var result = new byte[count];
                    sp.Read(result, 0, count);

                    var sb = new StringBuilder();
                    foreach (var r in result)
                    {
                        // X2 gives two uppercase digits per byte, so the bytes 01 and AB become
                        // "01AB".
                        sb.Append(r.ToString("X2"));
                    }

                    //write command succeed
                    _readAll = true;

                    return sb.ToString();
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        #endregion
    }
}
