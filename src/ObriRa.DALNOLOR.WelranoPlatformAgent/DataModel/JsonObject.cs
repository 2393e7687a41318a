namespace ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel
{
    /// <summary>
    /// Base of objects written as JSON with the default converter.
    /// </summary>
    public abstract class JsonObject
    {
        public virtual string ToJson()
        {
            return IotGatewayRoot.DefaultJsonConverter.Serialize(this);
        }
    }
}
