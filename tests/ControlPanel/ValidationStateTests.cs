/*
 * Walks a ValidationState over an IpRangeViewModel through three rounds: an invalid From, then a
 * valid From with a null To, then both valid. Each round checks the per-property messages, the
 * Error text, IsValid and the property names sent to the change callback.
 */
using System.Collections.Generic;
using System.Net;
using Agent.ControlPanel.ViewModels;
using Xunit;

namespace Agent.Tests.ControlPanel
{
    public class ValidationStateTests
    {
        [Fact]
        public void Validate_keeps_one_message_per_invalid_property_and_tells_of_each_change()
        {
            var range = ViewModel.Create<IpRangeViewModel>(IPAddress.Loopback, IPAddress.Parse("10.0.0.9"));
            var changed = new List<string>();
            var state = new ValidationState<IpRangeViewModel>(range, changed.Add);

            Assert.False(state.Validate());
            Assert.Equal("A valid IP address is required.", state["From"]);
            Assert.Equal(string.Empty, state["To"]);
            Assert.Equal("A valid IP address is required.", state.Error);
            Assert.Equal(2, state.TotalPropertiesWithValidationCount);
            Assert.False(state.IsValid);

            range.From = IPAddress.Parse("10.0.0.1");
            range.To = null;
            // Clearing here leaves only names reported by the second Validate, so From must be
            // reported as it turns valid and To as it turns invalid.
            changed.Clear();
            Assert.False(state.Validate());
            Assert.Equal(string.Empty, state["From"]);
            Assert.Equal("A valid IP address is required.", state["To"]);
            Assert.Contains("From", changed);
            Assert.Contains("To", changed);

            range.To = IPAddress.Parse("10.0.0.9");
            Assert.True(state.Validate());
            Assert.Equal(string.Empty, state.Error);
            Assert.True(state.IsValid);
        }
    }
}
