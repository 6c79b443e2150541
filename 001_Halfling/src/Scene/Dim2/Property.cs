namespace Halfling.Scene.Dim2
{
    /// <summary>
    /// Base of the values a node holds by type in Node.Properties. Each property class has a
    /// static Default that is used when no node in the chain sets it.
    /// </summary>
    public abstract class Property
    {
    }
}
