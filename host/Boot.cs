// The boot as the Unity player runs it: the server stand-in, this machine's settings, the preloader scene, the frame loop until the main page.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public sealed class Boot : IDisposable
    {
        public const int FrameLimit = 3000;

        readonly GameServerProcess server;
        readonly bool ownsServer = true;

        // Why the boot failed, or null when it reached the main page.
        public string Failure { get; private set; }

        public static string RepoRoot()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "Program.sln"))) return dir.FullName;
            throw new DirectoryNotFoundException("Program.sln not found above " + AppContext.BaseDirectory);
        }

        // Boots the game against a server stand-in started here, or against the one already running on 127.0.0.1:serverPort.
        // tutorial: the server stand-in started here starts a new guest at the tutorial's first state; competition: its special event is the weekly competition.
        // eventLength: the special event ends that many seconds after the guest's first login.
        public Boot(int? serverPort = null, bool tutorial = false, bool competition = false, int eventLength = 0)
        {
            Steps.Server = server = serverPort.HasValue ? new GameServerProcess(serverPort.Value) : new GameServerProcess(RepoRoot(), tutorial, competition, eventLength);
            Failure = Start();
        }

        // Boots the game against a server stand-in the caller started and keeps running, so that a later boot meets the same guest.
        public Boot(GameServerProcess server)
        {
            Steps.Server = this.server = server;
            ownsServer = false;
            Failure = Start();
        }

        // The boot alone: the game started, the server stand-in stopped; null when it reached the main page.
        public static string Run()
        {
            using (var boot = new Boot()) return boot.Failure;
        }

        string Start()
        {
            Debug.Log("host: server stand-in on 127.0.0.1:" + server.Port + " (TLS), 127.0.0.1:" + server.HttpPort + " (HTTP)");
            string contentUrl = "http://127.0.0.1:" + server.HttpPort;
            foreach (string id in new[] { "bcd_configuration_data", "bcd_asset_bundle_path_data" })
            {
                PlayerPrefs.SetInt(id + "_use_custom", 1);
                PlayerPrefs.SetString(id + "_custom_data", contentUrl);
            }
            Debug.Log("host: build configuration: configuration and asset bundles from " + contentUrl);

            Scenes.Register(server.Port, server.HttpPort);
            SceneManager.LoadScene("preloader");
            Debug.Log("host: loading scene preloader");

            var steps = new List<(string name, Func<bool> done, Func<string> detail)>
            {
                ("configuration loaded and parsed", () => ConfigurationManager.Instance != null && ConfigurationManager.Instance.dataReady,
                    () => "version " + ConfigurationManager.Instance.GetUsedConfigurationVersion()),
                ("scene main loaded", () => UIManager.Instance != null, () => UIManager.Instance.name),
                ("connected to the server", () => ServerConnection.Instance != null && ServerConnection.Instance.ClientIsConnected,
                    () => ServerConnection.Instance.currentServerData.url + ":" + ServerConnection.Instance.currentServerData.server_port),
                ("guest login: user data received", () => PlayerData.Instance != null && !string.IsNullOrEmpty(PlayerData.Instance.userData.id),
                    () => "user id " + PlayerData.Instance.userData.id + ", realm " + PlayerData.Instance.loginData.realm),
                ("main page shown", () => UIManager.Instance != null && (UIManager.Instance.ActivePageName == UIPreloader.DEFAULT_PAGE
                    || UIManager.Instance.ActivePageName == "TutorialInGamePage" && Manager<TutorialManager>.Get().IsInTutorial()), // or the tutorial's first page
                    () => UIManager.Instance.ActivePageName),
            };
            int next = 0;
            bool networkError = false;
            for (int frame = 0; frame < FrameLimit && next < steps.Count && !networkError; frame++)
            {
                Frame();
                while (next < steps.Count && steps[next].done())
                {
                    Debug.Log("boot: " + steps[next].name + " (" + steps[next].detail() + ") at frame " + Time.frameCount);
                    next++;
                }
                networkError = next < steps.Count && UIRoot.Instance != null && UIRoot.Instance.networkErrorGo.activeInHierarchy; // the server not reached: the boot ends there
                if (networkError)
                    Debug.Log("boot: network error shown (" + UINetworkError.NetworkErrorType + ") at frame " + Time.frameCount + ", before: " + steps[next].name);
            }
            if (next < steps.Count && !networkError) return "not reached within " + FrameLimit + " frames: " + steps[next].name;
            Steps.Settle();
            return null;
        }

        // One frame of the player, with a moment for the connection's thread and the server stand-in to answer.
        public static void Frame()
        {
            HeadlessLoop.Frame();
            Thread.Sleep(5);
        }

        // The player's end: its connection closed as the process's end closes it, then the server stand-in it started stopped.
        public void Dispose()
        {
            if (ServerConnection.Instance != null) ServerConnection.Instance.DisconnectFromServer();
            if (ownsServer) server.Dispose();
        }
    }
}
