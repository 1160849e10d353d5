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

    public string getName()
    {
        return connectionProps.Name;
    }

    public tagNETCON_STATUS getCurrent()
    {
        return connectionProps.Status;
    }

    /// <summary>
    /// Enables sharing on this connection as the given side: public for the internet connection,
    /// private for the hosted adapter.
    /// </summary>
    public void setNewType(tagSHARINGCONNECTIONTYPE type)
    {
        sharingConfiguration.EnableSharing(type);
    }
}
