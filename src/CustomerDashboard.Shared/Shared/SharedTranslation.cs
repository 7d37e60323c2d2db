namespace CustomerDashboard.Shared.Shared;

/// <summary>
/// Marker type of the shared texts: SharedTranslation.resx and one SharedTranslation.{culture}.resx for each language.
/// </summary>
public class SharedTranslation
{
}
