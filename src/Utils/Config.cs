using System.Diagnostics;
using System.IO;
using System.Text;
using IniFile;

namespace AllaVia.Utils
{
  public class Config
  {
    static string inifile = FileSystem.GetBaseRoot() + "Config.ini";
    static Ini ConfigIniFile;
    public static void LoadFile()
    {
      IniLoadSettings settings = new IniLoadSettings { Encoding = Encoding.Unicode, DetectEncoding = true, CaseSensitive = true };
      ConfigIniFile = new Ini(settings);
      try
      {
        ConfigIniFile = Ini.Load(File.ReadAllText(inifile), settings);
      }
      catch (System.Exception e)
      {
        Program.Error(e.Message);
      }
    }

    public static bool ConfigFileExist()
    {
      if(ConfigIniFile == null)
      {
        return false;
      }
      return ConfigIniFile.Count > 0;
    }

    public static float Read(float def, string variable, string section)
    {
      float res = def;
      try
      {
          res = (float)GrabSection(section)[variable];
      }
      catch
      {
#if DEBUG
        Debug.WriteLine("[X] [CONFIG READ] id: \"{0}\" does not exist", new string[] { variable });
#endif
      }
      return res;
    }
    public static int Read(int def, string variable, string section)
    {
      int res = def;
      try
      {
          res = (int)GrabSection(section)[variable];
      }
      catch {
#if DEBUG
        Debug.WriteLine("[X] [CONFIG READ] id: \"{0}\" does not exist", new string[] { variable });
#endif
      }
      return res;
    }
    public static ulong Read(ulong def, string variable, string section)
    {
      ulong res = def;
      try
      {
          res = (ulong)GrabSection(section)[variable];
      }
      catch{
#if DEBUG
        Debug.WriteLine("[X] [CONFIG READ] id: \"{0}\" does not exist", new string[] { variable });
#endif
      }
      return res;
    }
    public static bool Read(bool def, string variable, string section)
    {
      bool res = def;
      try
      {
          res = (bool)GrabSection(section)[variable];
      }
      catch
      {
#if DEBUG
        Debug.WriteLine("[X] [CONFIG READ] id: \"{0}\" does not exist", new string[] { variable });
#endif
      }
      return res;
    }
    public static string Read(string def, string variable, string section)
    {
      string res = Read(variable, section);
      
      if (res == null)
      {
#if DEBUG
        Debug.WriteLine("[X] [CONFIG READ] id: \"{0}\" does not exist", new string[] { variable });
#endif
        return def;
      }

      if (res.Equals(""))
      {
#if DEBUG
        Debug.WriteLine("[X] [CONFIG READ] id: \"{0}\" is empty \"{0}\" will be set to default.", new string[] { variable });
#endif
        res = def;
      }

      return res;
    }

    public static string Read(string variable, string section)
    {
      return (string)GrabSection(section)[variable];
    }

    public static void Write(string Key, string Value, string Section)
    {
      WriteToSection(Key, Value, Section);
    }

    public static Section GrabSection(string Section, string comment = null)
    {
      foreach (Section section in ConfigIniFile)
      {
        if (section.Name.Equals(Section))
        {
          return section;
        }
      }

      Section ns = new Section(Section, comment);
      ConfigIniFile.Add(ns);

      return ns;
    }

    public static Property GetProperty(Section section, string Key)
    {
      foreach (Property property in section)
      {
        if (property.Name.Equals(Key))
        {
          return property;
        }
      }
      Property np = new Property(Key, "");
      section.Add(np);
      return np;
    }

    public static void WriteToSection(string Key, string Value, string Section, string comment = null, bool blankline = false)
    {
      Section section = GrabSection(Section, comment);
      GetProperty(section, Key).Value = Value;

      if (blankline)
        section.AddBlankLine();
    }

    public static void CreateFile()
    {
      var f = new Ini();
      f.Add(new Section("BotEngine") { ["Version"] = Program.version});
      f.SaveTo(inifile);
    }
    public static void Save()
    {
      ConfigIniFile.SaveTo(inifile);
    }
  }
}
