namespace LORREVEX.Framework
{
    /// <summary>
    /// An entry of the presets menu: Name under the submenu Root (empty for the top level), with
    /// the setup text Content ("-" with empty content is a separator).
    /// </summary>
    public class ProgramPresets
    {
        public ProgramPresets(string root, string name, string content)
        {
            Root = root;
            Name = name;
            Content = content;
        }

        public string Root { get; private set; }

        public string Name { get; private set; }

        public string Content { get; private set; }
    }
}
