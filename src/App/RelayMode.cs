namespace App
{
    /// <summary>
    /// How a supply is driven; FVMIClamp forces voltage and measures current, inside a current clamp.
    /// </summary>
    public enum RelayMode
    {
        FVMIClamp
    }
}
