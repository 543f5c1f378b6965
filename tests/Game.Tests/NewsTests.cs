using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using NewsCms;
using Player;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The start menu shows the news and the promo the news stand-in serves for this game version, hides
    /// the one for another version, and still starts once the server is gone.
    /// </summary>
    public class NewsTests
    {
        private GamePlayer _player;

        [Fact]
        public void StartMenuShowsNewsForThisVersionAndStartsWithoutServer()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Environment.SetEnvironmentVariable("GAME_HOSTS", "directus.news.example=http://127.0.0.1:" + port);
            try
            {
                string online;
                using (NewsServer.Start(port, Path.Combine(AppContext.BaseDirectory, "data")))
                {
                    online = StartMenuScreen();
                    // Closing the promo acknowledges it, so no later player in this process shows it.
                    _player.Execute("click PromoPanel/CloseButton");
                }
                Assert.Contains("StartMenu/NewsPanel/HeaderLabel: New claws in the shop", online);
                Assert.Contains("StartMenu/PromoPanel/BodyLabel: The soundtrack is out now.", online);
                Assert.DoesNotContain("Version 2 preview", online);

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

        private string StartMenuScreen()
        {
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid()));
            StringWriter output = new StringWriter();
            _player = new GamePlayer(output);
            _player.Start();
            _player.Execute("wait 1");
            _player.Execute("screen");
            return output.ToString();
        }
    }
}
