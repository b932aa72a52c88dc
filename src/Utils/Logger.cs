/*
 * Entries waiting for the OBS overlays: one chat box line (the user, the message, its emotes,
 * badges and chat style) and one alert (who, the text, the sound and image, volume and length).
 */
namespace AllaVia.Utils
{
  public class Logger
  {
    public class Chat
    {
      public CArgumentClient Client;
      public string Message;
      public string Emotes;
      public string Badges;
      public string ChatStyle;

      public Chat(CArgumentClient client, string message, string emotes, string badges, string chatStyle)
      {
        Client = client;
        Message = message;
        Emotes = emotes;
        Badges = badges;
        ChatStyle = chatStyle;
      }
    }

    public class AlertBox
    {
      public string DisplayName;
      public string Message;
      public string Output;
      public string Sound;
      public string Image;
      public float Volume;
      public float Length;

      public AlertBox(string displayName, string message, string output, string sound, string image, float volume, float length)
      {
        DisplayName = displayName;
        Message = message;
        Output = output;
        Sound = sound;
        Image = image;
        Volume = volume;
        Length = length;
      }
    }
  }
}
