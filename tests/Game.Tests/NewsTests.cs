using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using NewsCms;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The start menu shows the news and the promo the news stand-in serves for this game version and
    /// player (first start or returning), hides the one for another version, and still starts once the
    /// server is gone.
    /// </summary>
    public class NewsTests
    {
        private PlayerSession _session;

        [Fact]
        public void StartMenuShowsNewsForThisVersionAndPlayerAndStartsWithoutServer()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Environment.SetEnvironmentVariable("GAME_HOSTS", "directus.news.example=http://127.0.0.1:" + port);
            try
            {
                string first, next, returning;
                using (NewsServer.Start(port, Path.Combine(AppContext.BaseDirectory, "data")))
                {
                    first = StartMenuScreen();
                    _session.Run("click NewsPanel/CloseButton", "wait 0.1");
                    next = _session.Screen();
                    // Closing the promo acknowledges it, so no later player in this process shows it.
                    _session.Run("click PromoPanel/CloseButton", "quit");
                    returning = StartMenuScreen(true);
                }
                Assert.Contains("StartMenu/NewsPanel/HeaderLabel: Welcome\n", first);
                Assert.Contains("StartMenu/PromoPanel/BodyLabel: The soundtrack is out now.", first);
                Assert.Contains("StartMenu/NewsPanel/HeaderLabel: New claws in the shop", next);
                Assert.DoesNotContain("Version 2 preview", next);
                Assert.Contains("StartMenu/NewsPanel/HeaderLabel: Welcome back", returning);

                string offline = StartMenuScreen();
                Assert.Contains("StartMenu/StartGameButton", offline);
                Assert.DoesNotContain("NewsPanel", offline);
                Assert.DoesNotContain("PromoPanel", offline);
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_HOSTS", null);
            }
        }

        private string StartMenuScreen(bool keepData = false)
        {
            _session = new PlayerSession(keepData);
            _session.Run("wait 1");
            return _session.Screen();
        }
    }
}
