namespace PririNor.Engine
{
    internal class PrefetchQueryConverter
    {
    }
}
