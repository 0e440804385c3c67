using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Security;
using System.IO;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
  /// <summary>
  /// Provides Rijndael symetric encryption for both memory buffers and file paths.
  /// </summary>
  public class Encryption
  {
    /// <summary>
    /// Provides Rijndael symetric encryption for data within a memory buffer.
    /// </summary>
    /// <param name="clearData">The buffer of data to encyrpt.</param>
    /// <param name="Key">The encryption Key.</param>
    /// <param name="IV">The encryption IV.</param>
    /// <returns>The encyrpted buffer of data.</returns>
    public static byte[] Encrypt( byte[] clearData, byte[] Key, byte[] IV )
    {
      //  Create a MemoryStream to accept the encrypted bytes 
      MemoryStream ms = new MemoryStream();

      //  Create a symetric algorithm - Set its key and IV
      Rijndael alg = Rijndael.Create();
      alg.Key = Key;
      alg.IV = IV;

      //  Create a CryptoStream through which we are going to be processing our data. 
      CryptoStream cs = new CryptoStream( ms, alg.CreateEncryptor(),
      CryptoStreamMode.Write );

      //  Write all the data we want to encrypt through the 
      //  stream
      cs.Write( clearData, 0, clearData.Length );

      //  Mark the end of the stream, flush any remaining data and dispose
      cs.Close();
      byte[] encryptedData = ms.ToArray();

      //  Returned encrypted data.
      return encryptedData;
    }

    /// <summary>
    /// Provides Rijndael symetric encryption for strings.
    /// </summary>
    /// <param name="clearText">The clear text string we wish to encrypt.</param>
    /// <param name="Password">The password to use for encryption (a Base64 encoded string of the encrypted data gets returned)</param>
    public static string Encrypt( string clearText, string Password )
    {
      // encode the string into a byte array
      byte[] clearBytes = System.Text.Encoding.Unicode.GetBytes( clearText );

      //  Create a symetric algorithm - Set its key and IV to predefined values 
      PasswordDeriveBytes pdbDeriver = new PasswordDeriveBytes( Password,
      new byte[]{0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
        0x00, 0x00, 0x00, 0x00, 0x00} );

      //  Encrypt the data
      byte[] clearEncData = Encryption.Encrypt( clearBytes,
      pdbDeriver.GetBytes( 32 ), pdbDeriver.GetBytes( 16 ) );

      //  We now have encrypted data in a byte[]. We need to store 
      //  this as a string.  Use Convert.ToBase64String to do this.
      return Convert.ToBase64String( clearEncData );
    }

    /// <summary>
    /// Provides Rijndael symetric decryption for data within a memory buffer.
    /// </summary>
    /// <param name="cipherData">The buffer of data to decrypt.</param>
    /// <param name="Key">The decryption Key.</param>
    /// <param name="IV">The decryption IV.</param>
    /// <returns>The decrypted buffer of data.</returns>
    public static byte[] Decrypt( byte[] cipherData, byte[] Key, byte[] IV )
    {
      //  Create a MemoryStream to accept the decrypted bytes 
      MemoryStream ms = new MemoryStream();

      //  Create a symetric algorithm - Set its Key and IV
      Rijndael alg = Rijndael.Create();
      alg.Key = Key;
      alg.IV = IV;

      //  Create a CryptoStream through which we are going to be processing our data. 
      CryptoStream cs = new CryptoStream( ms, alg.CreateDecryptor(),
      CryptoStreamMode.Write );

      //  Write all data to the crypto stream and flush it.
      cs.Write( cipherData, 0, cipherData.Length );

      //  Mark the end of the stream, flush any remaining data and dispose
      cs.Close();
      byte[] decryptedData = ms.ToArray();

      //  Return decrypted data.
      return decryptedData;
    }

    /// <summary>
    /// Provides Rijndael symetric decryption for strings.
    /// </summary>
    /// <param name="cipherText">The string we wish to decrypt.</param>
    /// <param name="Password">The password to use for decryption.</param>
    /// <returns>The decrypted string</returns>
    public static string Decrypt( string cipherText, string Password )
    {
      //  Convert our parameters into byte[]s by first converting 
      //  them into string, then exploding them into byte arrays to use with the
      //  symetric library.

      // decode the Base64 string into a byte array
      byte[] cipherBytes = Convert.FromBase64String( cipherText );

      //  Crearte a symetric algorithm - set to predefined values.
      PasswordDeriveBytes pdbDeriver = new PasswordDeriveBytes( Password,
      new byte[]{0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
        0x00, 0x00, 0x00, 0x00, 0x00} );

      //  Decrypt the data.
      byte[] clearDecData = Encryption.Decrypt(cipherBytes,
      pdbDeriver.GetBytes( 32 ), pdbDeriver.GetBytes( 16 ) );

      // convert the decrypted byte array back to a string
      return System.Text.Encoding.Unicode.GetString( clearDecData );
    }


    /// <summary>
    /// Returns a SHA-256 hex hash string for the given file.
    /// </summary>
    /// <param name="filepath">path to the input file</param>
    /// <returns>string containing the hex hash</returns>
    public static string SHA256Hash( string filepath )
    {
      if ( !File.Exists( filepath ) )
        return string.Empty;

      using ( var fs = new FileStream( filepath, FileMode.Open, FileAccess.Read ) )
      {
        SHA256 sha256 = SHA256.Create();
        byte[] hash = sha256.ComputeHash( fs );
        var sb = new StringBuilder();
        foreach ( byte b in hash )
          sb.Append( b.ToString( "x2" ) );

        return sb.ToString();
      }
    }
  }
}
