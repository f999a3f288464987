namespace LordaRio.UI.Common
{
    /// <summary>
    /// Licence type, cast to and from the key worker's int LicenseType.
    /// </summary>
    public enum LicenseVersion
    {
        Demo = 0,
        DemoVersion = Demo,
        Standart = 1,
        Enterprise = 2,
        Service = 3,
        ServiceVersion = Service,
        trail = 4
    }
}
