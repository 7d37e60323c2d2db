/*
 * Holds a contact form's fields and joins them into one comma-separated line in ToString.
 */
namespace CustomerDashboard.Shared.Models;

public class ContactFormViewModel
{
	public string Subject { get; set; }

	public string Phone { get; set; }

	public string Message { get; set; }

	public string DeviceId { get; set; }

	public override string ToString()
	{
		return $"{DeviceId},{Subject}, {Phone},{Message}";
	}
}
