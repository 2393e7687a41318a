/*
 * Contract to store one value of T, read it back or clear it.
 */
namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.IO
{
    public interface ISerializer<T>
    {
        void Clear();
        T Deserialize();
        void Serialize(T value);
    }
}
