/*
 * A supplier's name with an optional phone number and email address.
 */
namespace JallaRel.Models
{
    public class Supplier
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Phone { get; set; }
        public string? Email { get; set; }
    }
}
