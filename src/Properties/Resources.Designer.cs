//------------------------------------------------------------------------------
// Strongly typed access to Properties/Resources.resx, in the shape its generator gives.
//------------------------------------------------------------------------------
using System.Globalization;
using System.Resources;

namespace DeepSoundDesktop.Properties;

internal class Resources
{
    private static ResourceManager resourceMan;

    internal static ResourceManager ResourceManager =>
        resourceMan ??= new ResourceManager("DeepSoundDesktop.Properties.Resources", typeof(Resources).Assembly);

    internal static CultureInfo Culture { get; set; }

    /// <summary>The paid-song pop-out's background video (a WMV file).</summary>
    internal static byte[] video => (byte[])ResourceManager.GetObject("video", Culture);
}
