namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.IO
{
    /// <summary>
    /// An object that carries a hash of its own content, so a stored copy can be checked.
    /// </summary>
    public interface ISignable
    {
        int Hash { get; set; }
        void SetHash();
    }
}
