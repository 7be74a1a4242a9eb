using System.Collections.Generic;
using System.Reflection;

namespace Telrirex.Setup.BootstrapperLibrary.Models
{
    /// <summary>
    /// A distribution group of the service database with the users it holds.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class GroupModel
    {
        public long GroupId { get; set; }

        public string Name { get; set; }

        public List<UserModel> Users { get; } = new List<UserModel>();
    }

    [Obfuscation(Exclude = true)]
    internal class UserModel
    {
        public long UserId { get; set; }

        public string Name { get; set; }
    }
}
