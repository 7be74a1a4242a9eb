using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Linq;
using Telrirex.Activation.DataModels.JetActivation;
using Xunit;

namespace Backend.Tests.Activation
{
    public class JetActivationContextTests
    {
        private sealed class ModelOf : JetActivationContext
        {
            public static DbModel Build()
            {
                var builder = new DbModelBuilder();
                new ModelOf().OnModelCreating(builder);
                builder.Entity<JetActivationCustomer>();
                return builder.Build(new DbProviderInfo("System.Data.SqlClient", "2008"));
            }

            private ModelOf() : base("Data Source=unused") { }
        }

        [Fact]
        public void Relationships_cascade_except_the_second_path_to_user_domains()
        {
            var model = ModelOf.Build();
            var associations = model.ConceptualModel.AssociationTypes.ToList();

            OperationAction DeleteOf(string from, string to) => associations
                .Where(a => a.Constraint.FromRole.GetEntityType().Name == from && a.Constraint.ToRole.GetEntityType().Name == to)
                .Select(a => a.Constraint.FromRole.DeleteBehavior).Single();

            Assert.Equal(OperationAction.Cascade, DeleteOf("JetActivationCustomer", "JetActivationCompany"));
            Assert.Equal(OperationAction.Cascade, DeleteOf("JetActivationUser", "JetActivationUserAddlDomain"));
            Assert.Equal(OperationAction.None, DeleteOf("JetActivationCompany", "JetActivationUserAddlDomain"));
        }
    }
}
