/*
 * Each fact runs a Backend.Server on a free loopback port and maps the backend host to it through
 * GAME_HOSTS, then signs players in one after another. Every player gets a data folder under
 * dataDir and a user given as "id:full name" in an environment setting, read when they sign in
 * from the settings. Later players see earlier ones as friend markers on the map and in the start
 * dialog's ranking. The last fact also covers a sign-in with no user and VK on a Russian locale.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class SocialTests : GameTest
{
    [Fact]
    public void VolumesAreAppliedAndKeptAcrossARestart()
    {
        // The second start reads the volumes back into the settings view and applies the music
        // volume to the game music as well.
        Start();
        Do("do MapView.OpenSettings", "set SettingsView.MusicVolume 0.3", "set SettingsView.SoundVolume 0.6", "do SettingsView.Close");
        Assert.Equal(0.3f, SoundManager.instance.mapMusicSrc.volume);

        Start();

        Assert.Equal(0.3f, ViewModel.UI.SettingsView.MusicVolume);
        Assert.Equal(0.6f, ViewModel.UI.SettingsView.SoundVolume);
        Assert.Equal(0.3f, SoundManager.instance.bgMusicSrc.volume);
    }

    /// <summary>
    /// Port 0 lets the system choose a free port; the listener is stopped at once so the server can
    /// bind that port.
    /// </summary>
    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Starts the game as a player in their own data folder and signs in from the settings
    /// as the user of the network's setting.</summary>
    void SignIn(string folder, string user, Assets.Scripts.Domain.Save save, string setting = "GAME_FACEBOOK_USER")
    {
        // Set before Start, so the save is written to and read from this player's folder, as
        // SavedGame(alice) later shows.
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", folder);
        Environment.SetEnvironmentVariable(setting, user);
        Start(save);
        Do("do MapView.OpenSettings", "do SettingsView.SignIntoFacebook", "do SettingsView.Close");
    }

    [Fact]
    public void PlayersOnTheServerSeeEachOtherAndABetterSaveIsTaken()
    {
        var port = FreePort();
        using (new Backend.Server(port))
        {
            // The backend host name resolves to the local server through this setting.
            Environment.SetEnvironmentVariable("GAME_HOSTS", "backend.example=127.0.0.1:" + port);
            var alice = Path.Combine(dataDir, "alice");
            SignIn(alice, "100:Alice Smith", MakeSave(0, 5, ("Level1", 1500), ("Level2", 1600), ("Level3", 1700), ("Level5*", 900)));
            Assert.True(ViewModel.UI.SettingsView.IsLinkedToFacebook);
            // The greeting uses the first word of the user's name.
            Assert.Equal("Hello, Alice!", ViewModel.UI.SettingsView.FacebookGreetingText);

            SignIn(Path.Combine(dataDir, "bob"), "200:Bob Brown", MakeSave(0, 5, Enumerable.Range(1, 5).Select(n => ("Level" + n, 1200)).ToArray()));
            var friend = UnityEngine.Object.FindObjectsOfType<FriendOnMapController>().Single();
            // Alice passed Level1 to Level3 and the bonus, so her marker on Bob's map stands at
            // Level4.
            Assert.Equal(Player.FindObject("Level4").transform.localPosition, friend.transform.localPosition);
            Do("click Level1");
            var ranking = ViewModel.UI.SocialBarView.Friends;
            Assert.Equal(2, ranking.Count);
            // On Level1 Alice's 1500 ranks above Bob's 1200, and the start dialog offers it as the
            // score to beat.
            Assert.Equal(("100", "Alice", "1500", 1), (ranking.GetItem(0).Id, ranking.GetItem(0).Name, ranking.GetItem(0).Score, ranking.GetItem(0).Number));
            Assert.Equal(("200", "Bob", 2), (ranking.GetItem(1).Id, ranking.GetItem(1).Name, ranking.GetItem(1).Number));
            Assert.Equal("Beat your friend's best: 1500", ViewModel.UI.StartLevelView.YourBestText);

            // A win posts and rebuilds the friend markers while the last ones still load their pictures.
            Service.puzzles["Level6"].Settings.goal = 400;
            Do("click Level6", "do StartLevelView.Play");
            PopThree();
            // wait 30 lets the win and its post finish before going home; the map must then show
            // one friend marker again.
            Do("wait 30", "do WinView.GoHome");
            Assert.Single(UnityEngine.Object.FindObjectsOfType<FriendOnMapController>());

            // Alice starts again with a weaker save that holds only Level1 but her player id; the
            // save with her four levels replaces it in memory and on disk.
            var fewer = MakeSave(0, 5, ("Level1", 1000));
            fewer.fbPlayerId = "100";
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", alice);
            Start(fewer);
            Assert.Equal(4, Service.save.levels.Count);
            Assert.Equal(4, SavedGame(alice).levels.Count);
        }
    }

    [Fact]
    public void ABonusLevelRanksOnlyItsPlayersAndSigningOutForgetsThem()
    {
        var port = FreePort();
        using (new Backend.Server(port))
        {
            Environment.SetEnvironmentVariable("GAME_HOSTS", "backend.example=127.0.0.1:" + port);
            // Alice passed Level1 to Level5 but never played the bonus; Bob did.
            SignIn(Path.Combine(dataDir, "alice"), "100:Alice Smith", MakeSave(0, 5, Enumerable.Range(1, 5).Select(n => ("Level" + n, 1500)).ToArray()));
            SignIn(Path.Combine(dataDir, "bob"), "200:Bob Brown", MakeSave(0, 5, ("Level1", 1200), ("Level2", 1200), ("Level3", 1200), ("Level4", 1200), ("Level5*", 900)));
            Assert.Single(UnityEngine.Object.FindObjectsOfType<FriendOnMapController>());

            // Alice is past the bonus level but never played it.
            Do("click Level5*");
            Assert.True(ViewModel.UI.SocialBarView.IsVisible);
            // Only Bob, who has a bonus score, is ranked there.
            Assert.Equal("200", ViewModel.UI.SocialBarView.Friends.GetItem(0).Id);
            Assert.Equal(1, ViewModel.UI.SocialBarView.Friends.Count);
            Do("do StartLevelView.Close");

            Do("do MapView.OpenSettings", "do SettingsView.SignOut");

            // Signing out removes the friend markers, clears both link flags and writes an empty
            // fbPlayerId to Bob's save.
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<FriendOnMapController>());
            Assert.False(ViewModel.UI.SettingsView.IsLinkedToFacebook);
            Assert.False(Service.settings.isLinkedToFacebook);
            Assert.Equal(string.Empty, SavedGame(Path.Combine(dataDir, "bob")).fbPlayerId);
        }
    }

    [Fact]
    public void WithNoUserTheSignInFailsAndARussianSystemSignsInThroughVK()
    {
        // No user setting is given, so the sign-in logs a failure and nothing is linked.
        Start();
        Do("do MapView.OpenSettings", "do SettingsView.SignIntoFacebook");
        Assert.False(ViewModel.UI.SettingsView.IsLinkedToFacebook);
        Assert.False(Service.settings.isLinkedToFacebook);
        Assert.Contains(Debug.lines, l => l.StartsWith("Sign-in failed"));

        // A Russian LANG switches the sign-in to VK, and the VK user setting supplies the player.
        Environment.SetEnvironmentVariable("LANG", "ru_RU.UTF-8");
        var port = FreePort();
        using (new Backend.Server(port))
        {
            Environment.SetEnvironmentVariable("GAME_HOSTS", "backend.example=127.0.0.1:" + port);
            SignIn(Path.Combine(dataDir, "ivan"), "300:Ivan Petrov", MakeSave(0, 5, ("Level1", 1500), ("Level2", 1600)), "GAME_VK_USER");

            Assert.Equal("Sign in with VK", ViewModel.UI.SettingsView.SignInText);
            Assert.True(Service.settings.isLinkedToVK);
            Assert.Equal("300", Service.save.vkPlayerId);
            // The VK link also sets the view's IsLinkedToFacebook flag and its greeting.
            Assert.True(ViewModel.UI.SettingsView.IsLinkedToFacebook);
            // A request to the /vk/post path shows up in the log.
            Assert.Contains(Debug.lines, l => l.EndsWith("/vk/post"));
            Assert.Equal("Hello, Ivan!", ViewModel.UI.SettingsView.FacebookGreetingText);

            SignIn(Path.Combine(dataDir, "anna"), "400:Anna Orlova", MakeSave(0, 5, ("Level1", 1200)), "GAME_VK_USER");
            Assert.Equal("Hello, Anna!", ViewModel.UI.SettingsView.FacebookGreetingText);
            var friend = UnityEngine.Object.FindObjectsOfType<FriendOnMapController>().Single();
            // Ivan passed Level1 and Level2, so his marker on Anna's map stands at Level3.
            Assert.Equal(Player.FindObject("Level3").transform.localPosition, friend.transform.localPosition);
            Do("click Level1");
            Assert.Equal(("300", "Ivan"), (ViewModel.UI.SocialBarView.Friends.GetItem(0).Id, ViewModel.UI.SocialBarView.Friends.GetItem(0).Name));
        }
    }
}
