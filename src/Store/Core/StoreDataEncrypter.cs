/*
 * Reversible XOR masking of strings and integers with a key, plus helpers that draw random keys
 * from a cryptographic random number generator.
 */
using System;
using System.Security.Cryptography;

namespace EvneDor.Store.Core
{
  public abstract class StoreDataEncrypter
  {
    #region "Encrypt"

    /// <summary>
    /// Each character is XORed with the key character at the same index modulo the key length, so
    /// with a 3-character key, index 4 uses key[1]. An empty value returns "" and an empty key is
    /// replaced by a fixed default.
    /// </summary>
    public static string Encrypt(string lValue, string lKey)
    {
      if (String.IsNullOrEmpty(lValue))
        return "";

      if (String.IsNullOrEmpty(lKey))
        lKey = "4441";


      int kl = lKey.Length;
      int vl = lValue.Length;
      char[] cs = new char[vl];
      for (int i = 0; i < vl; ++i)
        cs[i] = (char) (lValue[i] ^ lKey[i%kl]);

      return new String(cs);
    }


    /// <summary>
    /// Applying the same XOR again restores the text. Unlike Encrypt, an empty key here returns
    /// null rather than using the default.
    /// </summary>
    public static string Decrypt(string lValue, string lKey)
    {
      if (String.IsNullOrEmpty(lValue) || String.IsNullOrEmpty(lKey) )
        return null;

      return Encrypt(lValue, lKey);
    }




    /// <summary>
    /// A zero key is replaced by a fixed key. Example: 5 with key 3 gives 6, and Decrypt(6, 3)
    /// gives 5 again.
    /// </summary>
    public static int Encrypt(int lValue, int lKey)
    {
      if (lKey == 0)
        lKey = 444444;

      return (lValue ^ lKey);
    }

    public static int Decrypt(int lValue, int lKey)
    {
      return Encrypt(lValue, lKey);
    }
    #endregion "Encrypt"


    #region "Helpers"
    private static RandomNumberGenerator pRandom = RandomNumberGenerator.Create();

    /// <summary>
    /// Reads 4 random bytes as an unsigned value and reduces it modulo lMaxExclusive, giving 0 to
    /// lMaxExclusive - 1; the argument must be positive.
    /// </summary>
    private static int NextRandom(int lMaxExclusive)
    {
      byte[] lBytes = new byte[4];
      pRandom.GetBytes(lBytes);
      return (int) (BitConverter.ToUInt32(lBytes, 0) % (uint) lMaxExclusive);
    }

    /// <summary>
    /// The result lies in 0 to int.MaxValue - 1, so it is never negative; a result of 0 would be
    /// swapped for the fixed key by Encrypt.
    /// </summary>
    public static int RandomKey_Int()
    {
      return NextRandom(int.MaxValue);
    }

    /// <summary>
    /// A length below 1 becomes 16; each character is picked independently from the fixed character
    /// table.
    /// </summary>
    public static string RandomKey_String(int lLength)
    {
      if (lLength < 1)
        lLength = 16;

      const string pChars = "abdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789!\"ï¿½$%^&*()_+=-\\,.<>[]{}@'#~;:|/";

      char[] cs = new char[lLength];
      for (int i = 0; i < lLength; ++i)
        cs[i] = pChars[NextRandom(pChars.Length)];

      return new String(cs);
    }



    #endregion "Helpers"
  }
}
