/*
 * Stores one user's favorites for one data source as a single string.
 */
namespace BelviDor.Database.Entities
{
    public class UserFavorite
    {
        public long DataSourceId { get; set; }

        public long UserId { get; set; }

        public string Favorites { get; set; }

        public virtual DataSource DataSource { get; set; }

        public virtual UserEntity User { get; set; }
    }
}
