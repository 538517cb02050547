/*
 * Tests the ERPUsers SOAP proxy and KnowledgeBase.ExecutaTopicId against an ErpUsersStandIn on a
 * free loopback port, which each test opens and disposes.
 */
using System.Threading;
using System.Web.Services.Protocols;
using Drarotro.Platform.CoreServices100;
using Drarotro.Platform.CoreServices100.ERPUsers;
using ERPUsersStandIn;
using Xunit;

namespace Tests.CoreServices
{
    public class ErpUsersServiceTests
    {
        [Fact]
        public void ExecutaTopicId_ReturnsTheAutoLoginAnswer()
        {
            using (var service = new ErpUsersStandIn(FreePort.Next()))
            {
                Assert.Equal("AutoLogin:<Topic Id=\"7\"/>", KnowledgeBase.ExecutaTopicId(service.Url, "<Topic Id=\"7\"/>"));
            }
        }

        [Fact]
        public void GetNewLicense_IsRefusedAndSendErpInfoAsyncCompletes()
        {
            using (var service = new ErpUsersStandIn(FreePort.Next()))
            using (var proxy = new ERPUsers { Url = service.Url })
            {
                Assert.Throws<SoapException>(() => proxy.GetNewLicense("<License/>"));

                var done = new ManualResetEventSlim();
                SendErpInfoCompletedEventArgs args = null;
                proxy.SendErpInfoCompleted += (s, e) => { args = e; done.Set(); };
                proxy.SendErpInfoAsync("<Info/>", "state");

                // The completed handler sets done, and the test waits up to ten seconds for it.
                // The result counts the 7 characters of "<Info/>".
                Assert.True(done.Wait(10000));
                Assert.Null(args.Error);
                Assert.Equal("state", args.UserState);
                Assert.Equal("Received 7 characters", args.Result);
            }
        }
    }
}
