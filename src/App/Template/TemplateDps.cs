namespace App.Template
{
    public static class TemplateDps
    {
        /// <summary>
        /// Forces voltage on the supply pins, on the smallest current range that holds the clamp,
        /// then waits waitMs to settle.
        /// </summary>
        public static void ApplyVoltage(string pins, double voltage, double currentClamp, int waitMs, RelayMode mode)
        {
            if (mode == RelayMode.FVMIClamp)
                Ins.Dps.Dps.Pins(pins).Mode.FVMI();
            if (currentClamp <= 250e-6)
                Ins.Dps.Dps.Pins(pins).CurrentRange._250uA();
            else if (currentClamp <= 2500e-6)
                Ins.Dps.Dps.Pins(pins).CurrentRange._2500uA();
            else
                Ins.Dps.Dps.Pins(pins).CurrentRange._500mA();
            Ins.Dps.Dps.Pins(pins).CurrentClamp(currentClamp, -currentClamp);
            Ins.Dps.Dps.Pins(pins).SetVoltage(voltage);
            Ins.Dps.Dps.Pins(pins).Connect();
            Ins.Dps.Dps.Pins(pins).Gate.On();
            Site.Hardware.Hardware.Wait(waitMs);
        }

        /// <summary>
        /// Brings the supply pins down to 0 V, waits waitMs, then disconnects them and turns the
        /// gate off.
        /// </summary>
        public static void Reset(string pins, double currentClamp, int waitMs)
        {
            Ins.Dps.Dps.Pins(pins).CurrentClamp(currentClamp, -currentClamp);
            Ins.Dps.Dps.Pins(pins).SetVoltage(0);
            Site.Hardware.Hardware.Wait(waitMs);
            Ins.Dps.Dps.Pins(pins).Disconnect();
            Ins.Dps.Dps.Pins(pins).Gate.Off();
        }
    }
}
