// Stand-in for the backend's database: the state of the stand-in API, in memory, seeded from seed.json.
using System.Text.Json;
using System.Text.Json.Serialization;
using CustomerDashboard.Domain.Auth;
using CustomerDashboard.Domain.Models;

namespace CustomerDashboard.Api;

public class StoredAlert : Alert
{
    public bool Acknowledged { get; set; }

    public double MinutesAgo { set => Timestamp = DateTimeOffset.UtcNow.AddMinutes(-value); }
}

public class StoredDevice : Device
{
    public string CustomerId { get; set; } = null!;

    public List<StoredAlert> Alerts { get; set; } = new();

    public double MinutesAgo { set => LastActivityTimestamp = DateTimeOffset.UtcNow.AddMinutes(-value); }
}

public class SeedJob : Job
{
    public double StartedMinutesAgo { set => StartTime = DateTime.UtcNow.AddMinutes(-value); }

    public double EndedMinutesAgo { set => EndTime = DateTime.UtcNow.AddMinutes(-value); }
}

public class SeedDevice : StoredDevice
{
    public List<SeedJob>? Jobs { get; set; }

    public List<ToolStatistics>? ToolStatistics { get; set; }
}

public record ContactMessage(string DeviceId, string Subject, string Phone, string Message);

public class Store
{
    private static readonly JsonSerializerOptions SeedOptions = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() }
    };

    public List<User> Users { get; set; } = new();

    public List<ServiceHub> ServiceHubs { get; set; } = new();

    public List<StoredDevice> Devices { get; set; } = new();

    public List<ContactMessage> Messages { get; } = new();

    public List<string> Telemetry { get; } = new();

    public Dictionary<string, string> Codes { get; } = new();

    public Dictionary<string, (string UserId, DateTimeOffset ExpireOn)> AccessTokens { get; } = new();

    public Dictionary<string, string> RefreshTokens { get; } = new();

    public static Store Load(string path)
    {
        var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), SeedOptions)!;
        var store = new Store { Users = seed.Users, ServiceHubs = seed.ServiceHubs };
        foreach (var device in seed.Devices)
        {
            if (device.Jobs != null || device.ToolStatistics != null)
            {
                device.Properties = new { Jobs = device.Jobs?.Cast<Job>().ToList(), device.ToolStatistics };
            }

            store.Devices.Add(device);
        }

        return store;
    }

    public AuthTicket Issue(string userId)
    {
        var ticket = new AuthTicket
        {
            AccessToken = Guid.NewGuid().ToString("N"),
            RefreshToken = Guid.NewGuid().ToString("N"),
            ExpireOn = DateTimeOffset.UtcNow.AddHours(1)
        };
        AccessTokens[ticket.AccessToken] = (userId, ticket.ExpireOn);
        RefreshTokens[ticket.RefreshToken] = userId;
        return ticket;
    }

    private class Seed
    {
        public List<User> Users { get; set; } = new();

        public List<ServiceHub> ServiceHubs { get; set; } = new();

        public List<SeedDevice> Devices { get; set; } = new();
    }
}
