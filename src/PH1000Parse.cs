using System.Linq;

namespace PH1000.Services
{
    /// <summary>
    /// Texts for the state values and bits that GetPh1000 reads. The device's own wording of them
    /// is not known here, so each text only names the value or the bit.
    /// </summary>
    public static class PH1000Parse
    {
        public static readonly string[] ChargerWorkstate = Texts(8, "Charger work state {0}");
        public static readonly string[] WorkState = Texts(8, "Inverter work state {0}");
        public static readonly string[] InvErrorMessage1 = Texts(16, "Inverter error 1 bit {0},");
        public static readonly string[] InvErrorMessage2 = Texts(16, "Inverter error 2 bit {0},");
        public static readonly string[] InvWarningMessage1 = Texts(16, "Inverter warning bit {0},");

        private static string[] Texts(int count, string format)
        {
            return Enumerable.Range(0, count).Select(i => string.Format(format, i)).ToArray();
        }
    }
}
