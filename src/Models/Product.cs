/*
 * Describes one stocked item for Entity Framework Core: code, name, optional description,
 * quantity, price and image path. It sits on one shelf through the required ShelfId and links to
 * at most one supplier through the nullable SupplierId.
 */
using Microsoft.EntityFrameworkCore;

namespace JallaRel.Models
{
    public class Product
    {
        public int Id { get; set; }
        public string Code { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public int Quantity { get; set; }
        public decimal Price { get; set; }
        public string? ImagePath { get; set; }
        public int ShelfId { get; set; }
        public Shelf? Shelf { get; set; }
        public int? SupplierId { get; set; }
        // Deleting a supplier keeps its products, with no supplier.
        [DeleteBehavior(DeleteBehavior.SetNull)]
        public Supplier? Supplier { get; set; }
    }
}
