using GartaDex;

namespace Telrirex.Data.Shared.Local
{
    internal class LocalDataSourceInfo : DataSourceInfo
    {
        /// <summary>
        /// The local source is created with DataSourceType.Universal and false for the base flag.
        /// </summary>
        public LocalDataSourceInfo(string name, int maxFilterLength)
            : base(name, DataSourceType.Universal, false)
        {
            this.MaxFilterLength = maxFilterLength;
        }

        /// <summary>
        /// Copies only the filter limit; the clone takes the new name.
        /// </summary>
        public override DataSourceInfo Clone(string name)
        {
            return new LocalDataSourceInfo(name, MaxFilterLength);
        }

        public override bool SupportsCompanies => true;
        public override int MaxFilterLength { get; }
    }
}
