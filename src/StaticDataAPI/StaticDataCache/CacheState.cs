/*
 * Holds a cached static-data response together with the client version and build type strings, and
 * moves them to and from a string-keyed dictionary tagged with "$classname". Its own fields are
 * written after the base members and read before the base reads its own.
 */
using System.Collections.Generic;
using EvneDor.StaticDataAPI.Core;

namespace EvneDor.StaticDataAPI.StaticDataCache
{
    public class CacheState : SelnoRelObject
    {
        public GetStaticDataResponse StaticDataResponse;
        public string                ClientVersion;
        public string                ClientBuildType;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"]                                  = "EvneDor.StaticDataAPI.StaticDataCache.CacheState";
            json["StaticDataResponse"]                          = StaticDataResponse;
            json["ClientVersion"]                               = ClientVersion;
            json["ClientBuildType"]                             = ClientBuildType;
        }
        
        public override void Deserialise(Dictionary<string, object> json)
        {
            // The nested response is read as a dictionary, passed to a converter and then cast, so
            // a non-null result of any other type throws InvalidCastException.
            StaticDataResponse                                  = (GetStaticDataResponse)EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<Dictionary<string, object>>(json, "StaticDataResponse"));
            ClientVersion                                       = SafeDeserialisation.GetValueOrDefault<string>(json, "ClientVersion");
            ClientBuildType                                     = SafeDeserialisation.GetValueOrDefault<string>(json, "ClientBuildType");
            base.Deserialise(json);
        }
    }
}
