using System.Threading.Tasks;
using MvaActivation.Win32;
using Xunit;

namespace Evritra.Voice.Tests.MvaActivation
{
    public class ConversationalSessionControllerTests
    {
        /// <summary>
        /// The feature unlock refuses the placeholder token, so the session stays unavailable and
        /// neither audio capture nor a state change is asked of the platform.
        /// </summary>
        [Fact]
        public async Task InitSession_WithTheRefusedUnlock_IsUnavailableAndStartsNothing()
        {
            var controller = ConversationalSessionController.Instance;

            Assert.Equal(SessionCapbility.Unavilable, controller.InitSession());
            Assert.False(await controller.StartAudio());
            Assert.False(await controller.RequestAgentStateChange(ActivationState.Listening));
        }
    }
}
