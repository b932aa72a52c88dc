using System;
using System.IO;
using System.Collections.Generic;

namespace AllaVia.Utils
{
  internal class FileSystem
  {
    public enum FileType
    {
      TextType,//.txt
      DatType,//.dat
      SavType,//savegame
      EDatTYpe,//.edat
      ETDType,//encryptedtextdata
    };

    static public void Msg(string msg)
    {
      Program.PrintToConsole(true, "[");
      Program.PrintToConsole(true, "FileSystem");
      Program.PrintToConsole(true, "] ");
      Program.PrintToConsole(true, msg + "\n");
    }

    public static string GetFileType(FileType type)
    {
      switch (type)
      {
        case FileType.TextType: return ".txt";
        case FileType.DatType: return ".dat";
        case FileType.SavType: return ".sav";
        case FileType.EDatTYpe: return ".edat";
        case FileType.ETDType: return ".etd";
        default: return ".txt";
      }
    }

    public static List<string> ReadFile(FileType type, string file, string default_text = "")
    {
      string ftype = GetFileType(type);
      string loc = GetDataFolder() + file + ftype;
      try
      {
        if(Program.IsDebug)
          Msg("Finished reading " + file + ftype);
        return new List<string>(File.ReadAllLines(GetDataFolder() + file + ftype));
      }
      catch
      {
        if(Program.IsDebug)
          Msg(string.Format("\"{0}\" does not exist, creates default file.", loc));
        try
        {
          File.WriteAllText(GetDataFolder() + file + ftype, default_text);
        }
        catch (Exception e)
        {
          Program.Error(e.Message);
        }
        try
        {
          return new List<string>(File.ReadAllLines(GetDataFolder() + file + ftype));
        }
        catch
        { }
      }
      return new List<string>();
    }

    public static bool WriteFile(FileType type, string file, IEnumerable<string> contents)
    {
      try
      {
        string ftype = GetFileType(type);
        File.WriteAllLines(GetDataFolder() + file + ftype ,contents);
        return true;
      }
      catch
      { }
      return false;
    }

    public static bool WriteFile(FileType type, string file, string[] contents)
    {
      try
      {
        string ftype = GetFileType(type);
        File.WriteAllLines(GetDataFolder() + file + ftype, contents);
        return true;
      }
      catch
      { }
      return false;
    }

    public static string GetBaseRoot(){ return AppDomain.CurrentDomain.BaseDirectory; }
    public static string GetUpdateFolder(){ return GetBaseRoot() + "Update/"; }
    public static string GetDataFolder(){ return GetBaseRoot() + "Data/"; }
    public static string GetWebFolder(){ return GetBaseRoot() + "Web/"; }
    public static string GetSoundFolder(){ return GetBaseRoot() + "Sound/"; }
    public static string GetMusicFolder(){ return GetBaseRoot() + "Music/"; }
    public static string GetAppFullPath(){ return GetBaseRoot() + AppDomain.CurrentDomain.FriendlyName; }
  }
}
