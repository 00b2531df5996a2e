/*
 * A plain user record with no behaviour; Id starts at -1 and the strings start empty rather than
 * null.
 */
namespace DataLibrary.Models
{
    public class UserModel
    {
        public int Id { get; set; } = -1;
        public string Email { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string FirstName { get; set; } = string.Empty;
        public string LastName { get; set; } = string.Empty;
        public bool Verified { get; set; } = false;
        public DateTime Created { get; set; }
    }
}
