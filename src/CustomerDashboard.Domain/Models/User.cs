/*
 * A signed-in user; Id and Email are declared non-null, and the customer and name fields may be
 * null.
 */
namespace CustomerDashboard.Domain.Models;

public class User
{
    public string Id { get; set; } = null!;

    public string? CustomerId { get; set; }

    public string Email { get; set; } = null!;

    public string? FirstName { get; set; }

    public string? LastName { get; set; }
}
