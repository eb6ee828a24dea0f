/*
 * Tests CurrentLocationInfo against a control interface built from a RealProxy, where every call
 * answers as ValidateConnection through a supplied function. In one case the function returns a
 * known location for one settings object and null for any other. In the other it throws
 * CannotConnectToTheServerException. The test follows how Refresh, GetLocationInfo and
 * CanConnectToTheServer react in each case.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Threading.Tasks;
using Agent.ControlPanel.Services;
using Agent.Data.Remote;
using Xunit;

namespace Agent.Tests.ControlPanel
{
    public class CurrentLocationInfoTests
    {
        /// <summary>
        /// An agent whose every operation is ValidateConnection, answered by the given function.
        /// </summary>
        private class Agent : RealProxy
        {
            private readonly Func<AgentConnectionSettings, LocationInfo> _validateConnection;

            public Agent(Func<AgentConnectionSettings, LocationInfo> validateConnection)
                : base(typeof(IAgentControlInterface))
            {
                _validateConnection = validateConnection;
            }

            public override IMessage Invoke(IMessage message)
            {
                // Any interface method lands here, and its first argument is taken as the
                // connection settings, whichever method was called.
                var call = (IMethodCallMessage)message;
                try
                {
                    return new ReturnMessage(_validateConnection((AgentConnectionSettings)call.Args[0]), null, 0, call.LogicalCallContext, call);
                }
                catch (Exception e)
                {
                    // The exception form of ReturnMessage makes the transparent proxy rethrow the
                    // exception to the caller; this is how the offline case raises
                    // CannotConnectToTheServerException.
                    return new ReturnMessage(e, call);
                }
            }
        }

        private static CurrentLocationInfo Lookup(Func<AgentConnectionSettings, LocationInfo> validateConnection)
        {
            // CurrentLocationInfo calls the transparent proxy, which routes each call into Invoke
            // above.
            return new CurrentLocationInfo((IAgentControlInterface)new Agent(validateConnection).GetTransparentProxy());
        }

        [Fact]
        public async Task The_agent_tells_the_location_and_whether_the_server_could_be_reached()
        {
            var known = new AgentConnectionSettings { LocationId = Guid.NewGuid() };
            var location = new LocationInfo { Name = "Office", CompanyName = "Company" };
            var info = Lookup(settings => settings == known ? location : null);

            await info.Refresh(known);
            Assert.Equal(location, info.CurrentLocation);
            // Other settings get a null location, yet this still counts as a reached server, as
            // the next assert shows.
            Assert.Null(await info.GetLocationInfo(new AgentConnectionSettings(), new CancellationTokenSource()));
            Assert.True(info.CanConnectToTheServer);

            var offline = Lookup(settings => throw new CannotConnectToTheServerException(new Exception()));
            // GetLocationInfo passes the connection failure on to the caller and clears
            // CanConnectToTheServer.
            await Assert.ThrowsAsync<CannotConnectToTheServerException>(() => offline.GetLocationInfo(known, new CancellationTokenSource()));
            Assert.False(offline.CanConnectToTheServer);
            // Refresh is awaited with no exception expected, so it absorbs the failure and leaves
            // CurrentLocation null.
            await offline.Refresh(known);
            Assert.Null(offline.CurrentLocation);
        }
    }
}
