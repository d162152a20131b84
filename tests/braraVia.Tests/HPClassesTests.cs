/*
 * Checks that text encrypted with a key decrypts back with the same key, and that a wrong key
 * gives different text or throws CryptographicException; also checks that two temporary folder
 * names differ.
 */
using HPClasses;
using Xunit;

public class HPClassesTests
{
    [Fact]
    public void EncryptDecryptRoundTrip()
    {
        string secret = HPGeneral.Encrypt("RECHNER-01 äöü", "Schlüssel24");
        Assert.NotEqual("RECHNER-01 äöü", secret);
        Assert.Equal("RECHNER-01 äöü", HPGeneral.Decrypt(secret, "Schlüssel24"));
        string wrong;
        try { wrong = HPGeneral.Decrypt(secret, "anderer"); } catch (System.Security.Cryptography.CryptographicException) { wrong = null; }
        Assert.NotEqual("RECHNER-01 äöü", wrong);
    }

    [Fact]
    public void TempFolderNamesAreNewOnEveryCall()
    {
        Assert.NotEqual(HPDirectory.CreateNewTempDirName(), HPDirectory.CreateNewTempDirName());
    }
}
