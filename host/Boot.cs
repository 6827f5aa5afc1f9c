// The boot as the Unity player runs it: the server stand-in, this machine's settings, the preloader scene, the frame loop until the main page.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Boot
    {
        public const int FrameLimit = 600;

        public static string RepoRoot()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "Program.sln"))) return dir.FullName;
            throw new DirectoryNotFoundException("Program.sln not found above " + AppContext.BaseDirectory);
        }

        public static string Run()
        {
            using (var server = new GameServerProcess(RepoRoot()))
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
                    ("main page shown", () => UIManager.Instance != null && UIManager.Instance.ActivePageName == UIPreloader.DEFAULT_PAGE,
                        () => UIManager.Instance.ActivePageName),
                };
                int next = 0;
                for (int frame = 0; frame < FrameLimit && next < steps.Count; frame++)
                {
                    HeadlessLoop.Frame();
                    while (next < steps.Count && steps[next].done())
                    {
                        Debug.Log("boot: " + steps[next].name + " (" + steps[next].detail() + ") at frame " + Time.frameCount);
                        next++;
                    }
                    Thread.Sleep(15);
                }
                return next == steps.Count ? null : "not reached within " + FrameLimit + " frames: " + steps[next].name;
            }
        }
    }
}
