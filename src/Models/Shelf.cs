/*
 * A storage shelf with a name, an optional description, location and image path, and an integer
 * capacity.
 */
namespace JallaRel.Models
{
    public class Shelf
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public string? Location { get; set; }
        public string? ImagePath { get; set; }
        public int Capacity { get; set; }
    }
}
