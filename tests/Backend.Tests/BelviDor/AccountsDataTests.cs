using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations.Infrastructure;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using BelviDor.Accounts.Data;
using BelviDor.Accounts.Data.Migrations;
using Xunit;

namespace Backend.Tests.BelviDor
{
    public class AccountsDataTests
    {
        private sealed class ModelOf : AccountsContext
        {
            public static XDocument Edmx()
            {
                var builder = new DbModelBuilder();
                new ModelOf().OnModelCreating(builder);
                var text = new StringBuilder();
                using (var writer = XmlWriter.Create(text))
                {
                    EdmxWriter.WriteEdmx(builder.Build(new DbProviderInfo("System.Data.SqlClient", "2012")), writer);
                }
                return XDocument.Parse(text.ToString());
            }

            private ModelOf() : base("Data Source=unused") { }
        }

        /// <summary>
        /// Tables, their columns and keys, in a stable order.
        /// </summary>
        private static string[] StoreModel(XDocument edmx) => edmx.Descendants()
            .Single(e => e.Name.LocalName == "StorageModels").Descendants()
            .Where(e => e.Name.LocalName == "EntityType" || e.Name.LocalName == "EntitySet" || e.Name.LocalName == "Association")
            .Select(e => e.ToString()).OrderBy(e => e, StringComparer.Ordinal).ToArray();

        [Fact]
        public void Latest_migration_targets_the_model_the_context_maps()
        {
            // EF reads the target through the designer's ResourceManager, then compares it with the
            // context's model to decide whether an automatic migration is due.
            var target = Convert.FromBase64String(((IMigrationMetadata)new DeleteLoginFix()).Target);
            XDocument stored;
            using (var unzip = new GZipStream(new MemoryStream(target), CompressionMode.Decompress))
            {
                stored = XDocument.Load(unzip);
            }

            Assert.Equal(StoreModel(ModelOf.Edmx()), StoreModel(stored));
            Assert.Contains(StoreModel(stored), e => e.Contains("Schema=\"Accounts\" Table=\"Logins\""));
        }
    }
}
