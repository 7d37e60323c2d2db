/*
 * Message records that name what changed: one device, all devices, a new alert, or a removed
 * subscription.
 */
using CustomerDashboard.Domain.Models;

namespace CustomerDashboard.Domain.Events;

public record DeviceUpdated(string Device);

public record DevicesUpdated;

public record AlertCreated(string DeviceId, Alert? Alert);

public record SubscriptionRemoved;
