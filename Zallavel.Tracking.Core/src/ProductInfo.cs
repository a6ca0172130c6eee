/*
 * Holds fixed product identity strings: name, version and token prefix.
 */
namespace Zallavel.Tracking.Core;

public static class ProductInfo
{
    public const string Name = "ZALLAVEL.TRACKING";
    public const string Version = "1.0.0";
    public const string TokenPrefix = "trk_";
}
