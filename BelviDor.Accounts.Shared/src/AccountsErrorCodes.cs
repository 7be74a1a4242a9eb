/*
 * Numeric error codes for account operations, forming one consecutive block from 120 to 130 with
 * one constant per failure kind. Each value must stay distinct so callers can tell failures apart
 * by number alone.
 */
namespace BelviDor.Accounts.Shared
{
    public static class AccountsErrorCodes
    {
        public const int UserNotFound = 120;
        public const int TenantNotFound = 121;
        public const int GroupExists = 122;
        public const int DuplicateLogin = 123;
        public const int InvalidLoginType = 124;
        public const int DeleteSelf = 125;
        public const int InvalidEmail = 126;
        public const int LoginCannotBeDeleted = 127;
        public const int GroupNotFound = 128;
        public const int UnsupportedLanguage = 129;
        public const int InvalidPasswordFormat = 130;
    }
}
