namespace AsyncClient.Interfaces.DataTypes
{
    /// <summary>
    /// Parameters of the realtime-index and injection callbacks (the program reads none of their members).
    /// </summary>
    public class IndexTask
    {
    }

    public class InjectionData
    {
    }
}
