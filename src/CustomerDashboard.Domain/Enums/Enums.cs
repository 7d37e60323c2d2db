/*
 * Enumerations shared by the domain: device kinds, alert severities and the grant types of an auth
 * ticket request.
 */
namespace CustomerDashboard.Domain.Enums;

public enum DeviceType
{
    Unknown,
    Programat,
    ProgramatA40T40,
    ProgramMill357,
    ProgramMill557,
    ProgramMill757
}

public enum AlertSeverity
{
    Critical,
    Major,
    Minor,
    Info
}

public enum GrantType
{
    authorization_code,
    access_token
}
