/*
 * Contract for turning objects into JSON text and back, by generic or by runtime type.
 */
using System;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Json
{
    public interface IJsonConverter
    {
        string Serialize(object value);
        T Deserialize<T>(string json);
        object Deserialize(string json, Type type);
    }
}
