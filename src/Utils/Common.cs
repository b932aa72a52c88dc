/*
 * Builds chat text and web panel markup for the bot. BucketFacts picks a random line containing
 * %name% or %target% placeholders, and ReplaceClientArguments later fills %name%, %user% and the
 * bit and subscription tokens with one viewer's values through ReplaceString. DisplayList renders
 * Prev, numbered and Next page forms for a list shown ten items per page. It uses GetPageNumber to
 * turn a page number into that page's first item index, then splices the markup into a template at
 * a placeholder. The GetSplitArgument overloads read command arguments and fall back to a default.
 */
using System;
using System.Collections.Generic;
using System.Media;
using System.Resources;
using System.Timers;
using System.Windows.Forms;

namespace AllaVia.Utils
{
  partial class Common
  {
    /// <summary>
    /// An empty target picks from the sixteen self-directed lines, and any other target picks from
    /// the six %target% lines; a null target throws at Equals. If the random value matches no case,
    /// output keeps whatever the caller passed in. Placeholders are left in place for the caller to
    /// fill.
    /// </summary>
    public static void BucketFacts(ref string output, string target = "", bool IsBroadcaster = false)
    {
      if (target.Equals(""))
      {
        switch (Math.Random(0, 15))
        {
          case 0: output = "%name% picked up the bucket. A sense of comfort was spreading trough them. Calming them.";
            break;
          // Only case 1 depends on IsBroadcaster, swapping the wording so the holder watches chat
          // rather than the streamer.
          case 1: output = IsBroadcaster ? "%name% held their reassurance bucket very closely while the chat was doing whatever they do when they watch this very stream." : "%name% held their reassurance bucket closely while they watched the streamer doing stupid things.";
            break;
          case 2: output = "\"Eight.\" the bucket said. \"Eight is better than number three.\" it exclaimed. %name% couldn't understand what the bucket meant by that. Why was the number eight far superior to the number three?";
            break;
          case 3: output = "A bucket is only allowed have single handle. Having two would cause the entire world to collapse.";
            break;
          case 4: output = "%name%\'s bucket is not like the others. It may look the same as any other bucket, but it was their bucket.";
            break;
          case 5: output = "A bucket.";
            break;
          case 6: output = "A bucket is everything, but don't tell anyone! Who knows what that would do to a person.";
            break;
          case 7: output = "The broom closet tells %name% that their bucket belongs in the broom closet.";
            break;
          case 8: output = "Did you know that a bucket can hold all kinds of liquids other than water? Shocking I know.";
            break;
          case 9: output = "Is a bucket REALLY a bucket?";
            break;
          case 10:
            output = "%name% loves buckets very much. melridorAYAYA";
            break;
          case 11:
            output = "This, is a bucket.";
            break;
          case 12:
            output = "%name% lost their bucket. Oh no!";
            break;
          case 13:
            output = "melridorHmm";
            break;
          case 14:
            output = "A reassurance bucket can reassure you that it is actually a bucket.";
            break;
          case 15:
            output = "Reassurance bucket's sold seperatly.";
            break;
        }
        return;
      } else
      {
        switch(Math.Random(0, 5))
        {
          case 0:
            output = "%target% picked up the bucket. A sense of comfort was spreading trough them. Calming them.";
            break;
          case 1:
            output = "%target% sadly does not own a bucket.";
            break;
          case 2:
            output = "The chance of %target% owning a bucket, is smaller than a bucket having two handles.";
            break;
          case 3:
            output = "%target% LOVES buckets! melridorAYAYA melridorAYAYA melridorAYAYA melridorAYAYA";
            break;
          case 4:
            output = "%target% Held their reassurance bucket very closely.";
            break;
          case 5:
            output = "%target% owns a bucket. Thankfully, it only has one handle.";
            break;
        }
        return;
      }
    }

    /// <summary>
    /// Plain value pair of an int index and a string, copied on assignment like any struct.
    /// </summary>
    public struct IntIndex
    {
      public int index;
      public string value;

      public IntIndex(int index, string value)
      {
        this.index = index;
        this.value = value;
      }
    }

    /// <summary>
    /// Only the hour and minute components of the TimeSpan come out, so leftover seconds and whole
    /// days are dropped: 3725 gives hours 1, minutes 2, and 90000 (one day and one hour) gives
    /// hours 1, minutes 0.
    /// </summary>
    public static void IntToTimeString(int seconds, out int minutes, out int hours)
    {
      var span = TimeSpan.FromSeconds(seconds);
      minutes = span.Minutes;
      hours = span.Hours;
    }

    /// <summary>
    /// Maps a zero-based page index id to the index of that page's first item, with ten items per
    /// page: listcount 25 and id 2 stop at i 20. An id past the last page, or below zero, returns
    /// 0, the same as page 0.
    /// </summary>
    public static int GetPageNumber(int listcount, int id)
    {
      int pnum = -1;
      for (int i = 0; i < listcount; i++)
      {
        if (i % 10 == 0)
        {
          pnum++;
          if (id == pnum)
          {
            return i;
          }
        }
      }
      return 0;
    }

    public static void DisplayList(ref string utfString, string action, string findstring, int iNav, int listcount, bool debug = false)
    {
      string result = "";
      try
      {
        // iNavID is the one-based page number used for navigation, with 0 treated as page 1.
        // iCurrID is the zero-based index of the highlighted page, so iNav 0 and iNav 1 both
        // highlight the first page.
        int iNavID = iNav;
        int iCurrID = iNav;
        if (iNav == 0)
        {
          iNavID = 1;
        }
        if (iNav > 0)
        {
          iCurrID--;
        }
        string header = "<form method=\"post\" action=\"" + action + "\">";
        string footer = "</form>";
        result = "";

        int navcount = -1;
        // The Prev form posts navid as the previous page number and id as that page's first item
        // index, both in hidden inputs.
        if (iNavID > 1)
        {
          int prevpg = iNavID - 1;
          result += header + "<input type=\"text\" name=\"id\" value=\"" + GetPageNumber(listcount, prevpg - 1) + "\" style=\"block-size: 0;visibility: hidden;position: absolute;z-index: -5;\" >" + "<input type=\"text\" name=\"navid\" value=\"" + prevpg + "\" style=\"block-size: 0;visibility: hidden;position: absolute;z-index: -5;\" >" + "<input type=\"submit\" name=\"navid\" class=\"previous\" value=\"Prev\" />" + footer;
        }

        List<string> pageelements = new List<string>();
        if (debug)
        {
          Program.PrintToConsole(false, "[WebServer] [DisplayList] iNavID: " + iNavID);
          Program.PrintToConsole(false, "[WebServer] [DisplayList] listcount: " + listcount);
        }
        // One form per ten items: navid is the one-based page number, id is the first item index,
        // and the page matching iCurrID gets the active class. With 35 items this yields four
        // pages with ids 0, 10, 20 and 30.
        for (int i = 0; i < listcount; i++)
        {
          if (i % 10 == 0)
          {
            string active = iCurrID == ++navcount ? " active" : "";
            string id = (navcount + 1).ToString();
            pageelements.Add(header + "<input type=\"text\" name=\"navid\" value=\"" + id + "\" style=\"block-size: 0;visibility: hidden;position: absolute;z-index: -5;\" >" + "<input type=\"text\" name=\"id\" value=\"" + i + "\" style=\"block-size: 0;visibility: hidden;position: absolute;z-index: -5;\" >" + "<input type=\"submit\" class=\"page" + active + "\" value=\"" + id + "\" />" + footer);
          }
        }

        int ipagecount = pageelements.Count;
        int sideCount = 5;
        // The window spans up to five pages either side of iNavID, clamped to 0 and the page
        // count; with 35 items and iNav 2 it runs from 0 to 4.
        int sidebefore = iNavID - sideCount > 0 ? (iNavID - sideCount) : 0;
        int sideafter = iNavID + sideCount < ipagecount ? (iNavID + sideCount) : ipagecount;
        int lastpage = pageelements.Count - 1;
        // When the window does not start at the first page, page one and an ellipsis are emitted
        // before it.
        if (sidebefore > 0)
        {
          try
          {
            result += pageelements[0];
          }
          catch { }
          result += "<span class=\"extra\">&hellip;</span>";
        }
        for (int i = sidebefore; i <= sideafter; i++)
        {
          try
          {
            // Setting lastpage to -1 records that the final page button was already emitted inside
            // the window, so the Next branch does not append it a second time.
            if (lastpage == i)
            {
              lastpage = -1;
            }
            result += pageelements[i];
          }
          catch { }
        }
        if (sideafter < ipagecount)
        {
          result += "<span class=\"extra\">&hellip;</span>";
          try
          {
            result += pageelements[ipagecount];
          }
          catch { }
        }
        // Next is added only before the last page; for 35 items on page 2 it posts navid 3 and id
        // 20.
        if (iNavID < ipagecount)
        {
          int nextpg = iNavID + 1;
          if (lastpage != -1)
          {
            result += pageelements[lastpage];
          }
          result += header + "<input type=\"text\" name=\"id\" value=\"" + GetPageNumber(listcount, nextpg - 1) + "\" style=\"block-size: 0;visibility: hidden;position: absolute;z-index: -5;\" >" + "<input type=\"text\" name=\"navid\" value=\"" + nextpg + "\" style=\"block-size: 0;visibility: hidden;position: absolute;z-index: -5;\" >" + "<input type=\"submit\" name=\"navid\" class=\"next\" value=\"Next\" />" + footer;
        }
      }
      catch { }
      // The replacement runs even after an exception, using whatever markup was built until then,
      // so the placeholder is always replaced.
      ReplaceString(ref utfString, findstring, result);
    }

    public static void ReplaceString(ref string output, string find, string replace)
    {
      // string.Replace substitutes every occurrence; an empty or null find throws, and a null
      // replace removes the matches.
      output = output.Replace(find, replace);
    }

    public static void ReplaceClientArguments(CArgumentClient client, ref string output)
    {
      ReplaceString(ref output, "%name%", client.GetDisplayname());
      ReplaceString(ref output, "%user%", client.GetUsername());
      ReplaceString(ref output, "%subscribe_months%", client.SubscriberMonthCount().ToString());
      ReplaceString(ref output, "%bits%", client.Bits().ToString());
      // %dollars% gets a dollar sign in front of the default string form of BitsInDollars.
      ReplaceString(ref output, "%dollars%", string.Format("${0}",client.BitsInDollars()));
    }

    /// <summary>
    /// An index past the end, or a null array, falls back to def.
    /// </summary>
    public static string GetSplitArgument(string[] args, int val, string def)
    {
      try
      {
        return args[val];
      } catch { }
      return def;
    }

    public static int GetSplitArgument(string[] args, int val, int def)
    {
      try
      {
        // A missing index or text that int.Parse rejects under the current culture returns def.
        return int.Parse(args[val]);
      } catch { }
      return def;
    }

    public static float GetSplitArgument(string[] args, int val, float def)
    {
      try
      {
        // float.Parse follows the current culture's decimal separator, and any failure returns
        // def.
        return float.Parse(args[val]);
      } catch { }
      return def;
    }
  }
}
