using PinsDataLib;

namespace App.Template
{
    public static class TemplatePpmu
    {
        /// <summary>
        /// Open/short: forces forceCurrent on the pins, inside the voltage clamps, and measures
        /// their voltage once waitMs has passed; the pins are released afterwards.
        /// </summary>
        public static void OS(string pins, double forceCurrent, out PinsData result, double voltageClampHigh, double voltageClampLow, int waitMs)
        {
            result = new PinsData();
            Ins.IO.Digital.Pins(pins).Disconnect();
            Ins.IO.Ppmu.Pins(pins).Mode.FIMV();
            Ins.IO.Ppmu.Pins(pins).CurrentRange._5mA();
            Ins.IO.Ppmu.Pins(pins).VoltageClamp(voltageClampHigh, voltageClampLow);
            Ins.IO.Ppmu.Pins(pins).SetCurrent(forceCurrent);
            Ins.IO.Ppmu.Pins(pins).Connect();
            Ins.IO.Ppmu.Pins(pins).Gate.On();
            Site.Hardware.Hardware.Wait(waitMs);
            Ins.IO.Ppmu.Pins(pins).Result(ref result, 1, 0, 10);
            Ins.IO.Ppmu.Pins(pins).SetCurrent(0);
            Ins.IO.Ppmu.Pins(pins).Gate.Off();
            Ins.IO.Ppmu.Pins(pins).Disconnect();
        }

        /// <summary>
        /// Takes the forced current off the pins, releases them and waits waitMs.
        /// </summary>
        public static void Reset(string pins, int waitMs)
        {
            Ins.IO.Ppmu.Pins(pins).SetCurrent(0);
            Ins.IO.Ppmu.Pins(pins).Gate.Off();
            Ins.IO.Ppmu.Pins(pins).Disconnect();
            Site.Hardware.Hardware.Wait(waitMs);
        }
    }
}
