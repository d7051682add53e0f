/*
 * Gives request and response types a base whose serialising and deserialising add nothing, so
 * subclasses supply only their own members.
 */
namespace EvneDor
{
    public class SelnoRelObject : SelnoRelSerialisable
    {
        protected override void SerialiseMembers(System.Collections.Generic.Dictionary<string, object> json)
        {
        }

        public override void Deserialise(System.Collections.Generic.Dictionary<string, object> json)
        {
        }
    }
}
