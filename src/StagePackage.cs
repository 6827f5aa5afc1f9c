/// <summary>
/// Stage sources: Local (0), External and two auto-download modes. Bundled is an alias of Local.
/// </summary>
public enum StagePackage
{
    Local = 0,
    External,
    ExternalAutoDownloadWifi,
    ExternalAutoDownloadAlways,
    Bundled = Local
}
