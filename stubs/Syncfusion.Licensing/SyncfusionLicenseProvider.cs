// Stand-in for Syncfusion.Licensing: a licence check that refuses every key (no key is valid here).
namespace Syncfusion.Licensing;

public static class SyncfusionLicenseProvider
{
    /// <summary>Checks the key: no key is valid, so the licence is always refused. The app goes on.</summary>
    public static void RegisterLicense(string key)
    {
        Console.WriteLine("[syncfusion] licence refused: the key is not a valid licence");
    }
}
