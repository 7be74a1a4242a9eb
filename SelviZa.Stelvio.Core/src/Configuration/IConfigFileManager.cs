/*
 * Declares loading a Config from a named file or without one, and saving a Config.
 */
namespace SelviZa.Stelvio.Core.Configuration
{
    public interface IConfigFileManager
    {
        Config LoadConfig(string configFile);

        Config LoadConfig();

        void SaveConfig(Config config);
    }
}
