/*
 * Holds one reading of the device as display text, filled field by field by
 * Ph1000ComSer.GetPh1000. The example program prints every public property by reflection, so a
 * property added here is listed there too. All values are strings except the six clock fields,
 * which are shorts. The tests show each field's scaling, traced below.
 */
namespace Model
{
    /// <summary>
    /// The values that Ph1000ComSer.GetPh1000 reads from the device, as display text with their units.
    /// </summary>
    public class Ph1000Model
    {
        /// <summary>
        /// In the tests, unit 5 register 0x4E21 holding 3 reads as "3", with no unit.
        /// </summary>
        public string InvMachineType { get; set; }
        public string InvMachineInfo { get; set; }
        public string InvMachineStartDate { get; set; }
        public string InvHardwareVersion { get; set; }
        public string InvSoftwareVersion { get; set; }
        public string InvProductedSerial { get; set; }
        /// <summary>
        /// Writing 1 to unit 5 register 0x4E8A with function 6 makes the next reading show "1"
        /// here.
        /// </summary>
        public string InverterChargerFromGridEnable { get; set; }
        public string InverterDischargerToGridEnable { get; set; }
        /// <summary>
        /// In the tests, a raw 250 at 0x4E8A + 7 reads as "25", a tenth of the register.
        /// </summary>
        public string InverterMaxDischargerCurrent { get; set; }
        public string InverterMaxChargerCurrent { get; set; }
        public string ChargerStartTimeH { get; set; }
        public string ChargerStartTimeM { get; set; }
        public string ChargerEndTimeH { get; set; }
        public string ChargerEndTimeM { get; set; }
        public string DischargerStartTimeH { get; set; }
        public string DischargerStartTimeM { get; set; }
        public string DischargerEndTimeH { get; set; }
        public string DischargerEndTimeM { get; set; }
        public string GridtieSafetyType { get; set; }
        public string GridLVPSlowProtetionValue { get; set; }
        /// <summary>
        /// In the tests, a raw 20 at 0x4EC1 + 5 reads as "200", ten times the register.
        /// </summary>
        public string GridLVPSlowProtetionTime { get; set; }
        public string GridOVPSlowProtetionValue { get; set; }
        public string GridOVPSlowProtetionTime { get; set; }
        public string GridLVPFastProtetionValue { get; set; }
        public string GridLVPFastProtetionTime { get; set; }
        public string GridOVPFastProtetionValue { get; set; }
        public string GridOVPFastProtetionTime { get; set; }
        /// <summary>
        /// In the tests, a raw 5000 at 0x4EC1 + 12 reads as "50", a hundredth of the register.
        /// </summary>
        public string FrequencyLowProtectionValue { get; set; }
        public string FrequencylowProtectionTime { get; set; }
        public string FrequencyHighProtectionValue { get; set; }
        public string FrequencyHighProtectionTime { get; set; }
        public string ReconectTime { get; set; }
        public string Q_UCharacteristicCurveStartPoint { get; set; }
        public string PF_PCharacteristicCurvePowerPoint { get; set; }
        public string PF_PCharacteristicCurveVoltPoint { get; set; }
        public string PowerRecoverSpeed { get; set; }
        public string OutputQMode { get; set; }
        public string ActivePowerSetting { get; set; }
        public string ReactivePowerSetting { get; set; }
        /// <summary>
        /// These six fields come from seven registers starting at 0x4EC1 + 40. The fourth register
        /// is skipped, so the hour comes from the fifth.
        /// </summary>
        public short Year { get; set; }
        public short Month { get; set; }
        public short Day { get; set; }
        public short Hour { get; set; }
        public short Minutes { get; set; }
        public short Seconds { get; set; }
        /// <summary>
        /// Holds the PH1000Parse.ChargerWorkstate text picked by the charger register at unit 1,
        /// 0x3B61. A raw 1 gives entry 1.
        /// </summary>
        public string ChargerWorkstate { get; set; }
        /// <summary>
        /// In the tests, a raw 512 at unit 1, 0x3B61 + 5 reads as "51.2 V".
        /// </summary>
        public string BatteryVoltage { get; set; }
        /// <summary>
        /// The register is read as signed: 0xFFF6 is -10, and a tenth of that gives "-1 A".
        /// </summary>
        public string BatteryCurrent { get; set; }
        public string BatteryPower { get; set; }
        public string ChargerTemperature { get; set; }
        public string PV1Voltage { get; set; }
        public string PV1Current { get; set; }
        public string PV1Power { get; set; }
        public string PV2Voltage { get; set; }
        public string PV2Current { get; set; }
        public string PV2Power { get; set; }
        /// <summary>
        /// In the tests, a raw 800 at unit 1, 0x3F5E + 9 reads as "800 W".
        /// </summary>
        public string PvPower { get; set; }
        /// <summary>
        /// A value outside the eight PH1000Parse.WorkState texts, such as 99, reads as "Value 99
        /// Out of Range,".
        /// </summary>
        public string WorkState { get; set; }
        public string InverterVoltage { get; set; }
        public string GridVoltage { get; set; }
        public string GridCurrent { get; set; }
        public string InverterCurrent { get; set; }
        public string LoadCurrent { get; set; }
        public string GridPower { get; set; }
        public string LoadPower { get; set; }
        public string GridFrequency { get; set; }
        public string InverterTemperature { get; set; }
        /// <summary>
        /// Built from two registers at 0x6271 + 44. The values 2 and 100 give "2010 KWH".
        /// </summary>
        public string TotalRechargeEnergy { get; set; }
        public string TotalDischargeEnergy { get; set; }
        public string TotalSellEnergy { get; set; }
        public string TotalGenerateEnergy { get; set; }
        /// <summary>
        /// Joins the set bits of two registers at 0x6271 + 60 in bit order. 0x0005 and 0x8000 give
        /// error 1 bits 0 and 2, then error 2 bit 15, each text ending in a comma.
        /// </summary>
        public string ErrorMessage { get; set; }
        /// <summary>
        /// In the tests, 0x0002 at 0x6271 + 64 gives the text for warning bit 1.
        /// </summary>
        public string WarningMessage { get; set; }
        /// <summary>
        /// In the tests, a raw 15 at unit 5, 0x62F1 reads as "1.5 KWH".
        /// </summary>
        public string DailySellEnergy { get; set; }
        public string DailyGenerateEnergy { get; set; }
        public string DailyRechargeEnergy { get; set; }
        public string DailyDischargeEnergy { get; set; }
    }
}
