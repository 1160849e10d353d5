/*
 * Loads the Log4Net.xml resource embedded in the program assembly into a new, separately named
 * log4net repository, and expects it to define exactly one appender: a FileAppender named
 * FileAppender.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Repository;
using Xunit;

namespace VirtualWiFiRouter.Tests
{
    public class LogConfigurationTests
    {
        [Fact]
        public void EmbeddedConfigurationYieldsTheFileAppenderThatTheLogIsPointedAt()
        {
            Assembly program = typeof(ConnectionSharingContext).Assembly;
            string resource = program.GetManifestResourceNames().Where(name => name.EndsWith("Log4Net.xml")).First();
            // A GUID name gives each run its own repository, so appenders in the default
            // repository or from earlier runs don't count toward the single appender.
            ILoggerRepository repository = LogManager.CreateRepository(Guid.NewGuid().ToString());
            using (Stream configStream = program.GetManifestResourceStream(resource))
            {
                XmlConfigurator.Configure(repository, configStream);
            }

            IAppender appender = Assert.Single(repository.GetAppenders());
            Assert.IsType<FileAppender>(appender);
            Assert.Equal("FileAppender", appender.Name);
        }
    }
}
