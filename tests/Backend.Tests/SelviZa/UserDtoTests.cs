using CloudPlatform.Licensing.API.Generated.V1;
using Google.Protobuf;
using Xunit;

namespace Backend.Tests.SelviZa
{
    /// <summary>
    /// Users as the platform's product API sends them: generated messages over the checked-in
    /// descriptors of user.proto, license.proto and organization.proto.
    /// </summary>
    public class UserDtoTests
    {
        [Fact]
        public void AUserWithLicensesAndOrganizationSurvivesTheWire()
        {
            var user = new UserDto
            {
                Id = 7,
                Email = "ann@example.com",
                SigninMethod = SignInMethodDto.SigninMethodFederated,
                Organization = new OrganizationDto { Id = 3, Name = "Acme", Accounts = { 11, 12 } },
                AssignedLicenses = { new LicenseAssignmentDto { ComponentName = "Reports", ProductEnvironmentId = "env-1" } },
                Permissions = { PermissionDto.PermissionViewUsers }
            };

            var parsed = UserDto.Parser.ParseFrom(user.ToByteArray());

            Assert.Equal(user, parsed);
            Assert.Equal(new[] { 11, 12 }, parsed.Organization.Accounts);
            // The JSON form walks the file descriptors, which fails if they don't fit the classes.
            Assert.Contains("\"productEnvironmentId\": \"env-1\"", JsonFormatter.Default.Format(parsed));
        }

        [Fact]
        public void AnEmptyEnvironmentIdDoesNotWipeAnEarlierOne()
        {
            var first = new LicenseAssignmentDto { ProductEnvironmentId = "env-1" };
            var second = new LicenseAssignmentDto { ProductEnvironmentId = "" };

            var merged = LicenseAssignmentDto.Parser.ParseFrom(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(first.ToByteArray(), second.ToByteArray())));

            Assert.Equal("env-1", merged.ProductEnvironmentId);
        }
    }
}
