namespace EvneDor
{
    /// <summary>
    /// Marker base type; any reply that is not a SelnoRelError is stored as a response.
    /// </summary>
    public class SelnoRelResponse : EvneDor.SelnoRelObject
    {
    }
}
