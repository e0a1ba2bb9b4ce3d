/*
 * Registers a folder under the temporary test directory and checks that it is recognised, with or
 * without a trailing separator, while a sibling folder there is not.
 */
using System.IO;
using Xunit;

public class InstallationTests
{
    [Fact]
    public void RegisteredFolderIsRecognisedAndAnotherIsNot()
    {
        var folder = Path.Combine(Path.GetTempPath(), "studio-tests", "kurulum");
        StudioInstallation.Register(folder);
        Assert.True(StudioInstallation.IsRegistered(folder));
        Assert.True(StudioInstallation.IsRegistered(folder + Path.DirectorySeparatorChar));
        Assert.False(StudioInstallation.IsRegistered(Path.Combine(Path.GetTempPath(), "studio-tests", "baska")));
    }
}
