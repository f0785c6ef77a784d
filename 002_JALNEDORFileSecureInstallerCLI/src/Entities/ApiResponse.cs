/*
 * Carries the license-check reply that VerifyUserLicense reads; a non-empty EncryptionKey is what
 * marks the check as successful.
 */
namespace JALNEDOR.FileSecure.Installer.CLI.Entities
{
    public class ApiResponse
    {
        public string EncryptionKey { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string CompanyId { get; set; }

    }
}
