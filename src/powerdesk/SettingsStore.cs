using System;
using System.Configuration;

public class SettingsStore
{
  public object GetSetting( string name, object defaultValue )
  {
    // read the program's configuration file
    string value = ConfigurationManager.AppSettings[name];
    if( value == null )
    {
      return defaultValue;
    }

    // same type as the default
    return Convert.ChangeType( value, defaultValue.GetType() );
  }
}
