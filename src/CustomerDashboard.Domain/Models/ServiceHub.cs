/*
 * Contact details of a service hub; ContactForm shows them and builds tel: and mailto: links from
 * Phone and Email.
 */
namespace CustomerDashboard.Domain.Models;

public class ServiceHub
{
    public string Id { get; set; } = null!;

    public string? Name { get; set; }

    public string? Address { get; set; }

    public string? Phone { get; set; }

    public string? Email { get; set; }
}
