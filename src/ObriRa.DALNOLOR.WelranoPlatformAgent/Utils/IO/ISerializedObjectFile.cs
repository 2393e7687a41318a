namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.IO
{
    /// <summary>
    /// Storage of one serialized object; Read gives null when nothing is stored.
    /// </summary>
    public interface ISerializedObjectFile<T>
    {
        T Read();
        void Write(T content);
    }
}
