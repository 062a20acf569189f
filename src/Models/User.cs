/*
 * A login account: a username, a password hash, and a role that starts as "User".
 */
namespace JallaRel.Models
{
    public class User
    {
        public int Id { get; set; }
        public string Username { get; set; } = string.Empty;
        public string PasswordHash { get; set; } = string.Empty;
        public string Role { get; set; } = "User";
    }
}
