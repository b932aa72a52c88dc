/*
 * Small number helpers for the chat games: an inclusive random range, clamping, and a roll that
 * succeeds with a given percentage.
 */
using System;

namespace AllaVia.Utils
{
  public static class Math
  {
    static readonly System.Random random = new System.Random();

    // Both ends are inclusive: the callers' ranges end on their last case.
    public static int Random(int min, int max)
    {
      lock (random)
      {
        return random.Next(min, max + 1);
      }
    }

    public static int Clamp(int value, int min, int max)
    {
      return value < min ? min : (value > max ? max : value);
    }

    // True with the given chance out of 100.
    public static bool HasRandomPercentage(float percentage)
    {
      lock (random)
      {
        return random.NextDouble() * 100.0 < percentage;
      }
    }
  }
}
