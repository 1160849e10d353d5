/*
 * Runs against the machine's real sharing manager: it wraps the first connection with its
 * properties and sharing configuration, calls setNewType with the private type, and expects
 * sharing to be enabled as that type, with a name and status matching the properties.
 */
using System.Linq;
using NETCONLib;
using Xunit;

namespace VirtualWiFiRouter.Tests
{
    public class ConnectionSharingContextTests
    {
        [Fact]
        public void SetNewTypeSharesTheConnectionAsThatTypeAndReportsItsNameAndStatus()
        {
            INetSharingManager manager = new NetSharingManager();
            // First throws if the machine lists no connection.
            INetConnection connection = manager.EnumEveryConnection.First();
            INetConnectionProps properties = manager.get_NetConnectionProps(connection);
            INetSharingConfiguration configuration = manager.get_INetSharingConfigurationForINetConnection(connection);
            ConnectionSharingContext context = new ConnectionSharingContext(connection, properties, configuration);

            context.setNewType(tagSHARINGCONNECTIONTYPE.ICSSHARINGTYPE_PRIVATE);

            Assert.True(configuration.SharingEnabled);
            Assert.Equal(tagSHARINGCONNECTIONTYPE.ICSSHARINGTYPE_PRIVATE, configuration.SharingConnectionType);
            Assert.Equal(properties.Name, context.getName());
            Assert.Equal(properties.Status, context.getCurrent());
        }
    }
}
