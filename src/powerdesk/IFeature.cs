// a PowerDesk feature, set going by the feature host
public interface IFeature
{
  bool Initialize();

  /// <summary>
  /// Program calls Start only after Initialize returns true; false ends it.
  /// </summary>
  bool Start();

  void Stop();
}
