namespace Telrirex.Licensing
{
    /// <summary>
    /// Where the e-mail address given in the express registration form is kept: a sub-key of the
    /// product's registry key (JetTrialVersionRegistryKey.SoftwareKey) and the value name in it.
    /// </summary>
    internal class JetBasicsTrialInfo
    {
        public static JetBasicsTrialInfo Instance { get; } = new JetBasicsTrialInfo();

        public string JetBasicsKey => "JetBasics";

        public string JetBasicsKeyName => "RegistrationEmail";
    }
}
