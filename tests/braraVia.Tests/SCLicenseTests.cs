/*
 * Writes the LICENCEMANAGER_ACTVEXNAME user setting, then expects IsRegistered to report
 * GRUNDMODUL as not registered.
 */
using SCLicense;
using SCStandard;
using Xunit;

public class SCLicenseTests
{
    public SCLicenseTests() { _ = SCTestData.DataDir; }

    [Fact]
    public void NoLicenceManagerMeansNotRegistered()
    {
        SCStd.SetUserSetting("LICENCE", "LICENCEMANAGER_ACTVEXNAME", "SCLicenceManager.Document");

        Assert.False(SCLicence.IsRegistered("GRUNDMODUL"));
    }
}
