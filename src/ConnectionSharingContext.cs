using NETCONLib;

/// <summary>
/// Holds one network connection together with its properties and sharing configuration, as passed
/// in.
/// </summary>
public sealed class ConnectionSharingContext
{
    private INetConnection connection;
    private INetConnectionProps connectionProps;
    private INetSharingConfiguration sharingConfiguration;

    public ConnectionSharingContext(INetConnection connection, INetConnectionProps properties, INetSharingConfiguration sharingConfiguration)
    {
        this.connection = connection;
        this.sharingConfiguration = sharingConfiguration;
        this.connectionProps = properties;
    }
}
