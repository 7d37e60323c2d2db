/*
 * A device keyed by its non-null serial number; ServiceHub is held as a plain string, and
 * Properties is typed object, so it can hold any value.
 */
using CustomerDashboard.Domain.Enums;

namespace CustomerDashboard.Domain.Models;

public class Device
{
    public string SerialNumber { get; set; } = null!;

    public string? Name { get; set; }

    public DeviceType Type { get; set; }

    public string? Model { get; set; }

    public string? MachineState { get; set; }

    public DateTimeOffset LastActivityTimestamp { get; set; }

    public string? ServiceHub { get; set; }

    public object? Properties { get; set; }
}
