namespace GartaDex.Resources
{
    /// <summary>
    /// Matches a text against a tag in any loaded culture (see <see cref="JetTags.AreEqual"/>).
    /// </summary>
    public static class TagExtensions
    {
        public static bool AreEqual(this string value, string tag, params object[] args)
        {
            return JetTags.AreEqual(value, tag, args);
        }
    }
}
