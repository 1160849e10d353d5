/*
 * Returns the embedded 64x64 logo icon from the resource set named after this class, through a
 * resource manager shared by all callers.
 */
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

[DebuggerNonUserCode, GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
internal sealed class Resources2
{
    private static ResourceManager resourceMan;
    private static CultureInfo resourceCulture;

    internal Resources2()
    {
    }

    internal static Icon VWRC_Standard_Logo_64x64()
    {
        // The manager is built on the first request and reused; resourceCulture is never assigned
        // here, so the lookup uses the current UI culture.
        if (resourceMan == null)
        {
            resourceMan = new ResourceManager("VirtualWiFiRouter.Resources2", typeof(Resources2).Assembly);
        }
        return (Icon)resourceMan.GetObject("VWRC_Standard_Logo_64x64", resourceCulture);
    }
}
