/*
 * Holds a replicator type and a region number as a pair compared by value; the default is None in
 * region 1.
 */
namespace GartaDex
{
    internal class ReplicatorInfo
    {
        #region Properties and Fields

        public ReplicatorTypes ReplicatorType { get; set; }
        public int Region { get; set; }

        #endregion

        #region Constructors

        public ReplicatorInfo()
        {
            ReplicatorType = ReplicatorTypes.None;
            Region = 1;
        }

        public ReplicatorInfo(ReplicatorTypes type, int region)
        {
            ReplicatorType = type;
            Region = region;
        }

        #endregion

        public override bool Equals(object obj)
        {
            // The exact runtime types must match, so a subclass instance never equals a base
            // instance.
            if (obj == null || GetType() != obj.GetType())
                return false;

            ReplicatorInfo info = (ReplicatorInfo)obj;

            return (ReplicatorType == info.ReplicatorType) && (Region == info.Region);
        }
        public override int GetHashCode()
        {
            // XOR is symmetric
            int hash = 0;
            // Equal pairs always produce equal hashes, as Equals requires; XOR of the two parts
            // means different pairs may still collide.
            hash ^= ReplicatorType.GetHashCode();
            hash ^= Region.GetHashCode();

            return hash;
        }
    }
}
