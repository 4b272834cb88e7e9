/// <summary>
/// Hands every caller the same SettingsStore, typed as object, so callers cast.
/// </summary>
public class ServiceLocator
{
  private static SettingsStore settings = new SettingsStore();

  public static object GetService()
  {
    return settings;
  }
}
