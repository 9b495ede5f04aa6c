namespace TalvoDor.SmartGlyc.Hubs
{
    /// <summary>
    /// A set of functions MainHub calls by module name.
    /// </summary>
    public interface IModule
    {
        string ModuleName { get; }
    }
}
