namespace DalnoVia.Library
{
    /// <summary>
    /// Settings loaded by Business.Setting at start-up; nothing reads a member of it yet.
    /// </summary>
    public class Config
    {
    }
}
