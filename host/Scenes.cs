// The scenes the game loads by name, built as Unity would load them: the objects, their components and serialized settings.
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static class Scenes
    {
        public static void Register(int serverPort, int httpPort)
        {
            HeadlessLoop.RegisterScene("preloader", () => PreloaderScene(serverPort, httpPort));
            HeadlessLoop.RegisterScene("main", MainScene);
        }

        static GameObject Inactive(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            else go.SetActive(false);
            return go;
        }

        static void PreloaderScene(int serverPort, int httpPort)
        {
            var managers = Inactive("BootManagers");
            managers.AddComponent<TimeManager>();
            var connection = managers.AddComponent<ServerConnection>();
            connection.TaskExecutorScriptRef = managers.AddComponent<TaskExecutorScript>();
            connection.serverDataList = new List<ServerData>();
            foreach (ServerData.ServerCategory category in System.Enum.GetValues(typeof(ServerData.ServerCategory)))
            {
                if (category == ServerData.ServerCategory.Production) continue;
                connection.serverDataList.Add(new ServerData
                {
                    category = category,
                    url = "127.0.0.1",
                    server_port = serverPort,
                    local_port = httpPort,
                    defaultForSet1 = category == ServerData.ServerCategory.Local ? BuildConfigurationPredefinedSet.EDITOR : BuildConfigurationPredefinedSet.NONE,
                    defaultForSet2 = category == ServerData.ServerCategory.Local ? BuildConfigurationPredefinedSet.DEVELOPMENT : BuildConfigurationPredefinedSet.NONE,
                    defaultForSet3 = category == ServerData.ServerCategory.Local ? BuildConfigurationPredefinedSet.LIVE : BuildConfigurationPredefinedSet.NONE,
                });
            }
            managers.AddComponent<ConfigurationManager>();

            var preloader = Inactive("Preloader");
            var page = Inactive("UIPreloader", preloader.transform);
            var ui = page.AddComponent<UIPreloader>();
            ui.loadingIcon = Inactive("LoadingIcon", page.transform);
            ui.loader = page.AddComponent<Animation>();
            ui.loader.clip = new AnimationClip { name = "Loading", length = 1f };

            managers.SetActive(true);
            preloader.SetActive(true);
        }

        static void MainScene()
        {
            var managers = Inactive("MainManagers");
            managers.AddComponent<GameManager>();
            managers.AddComponent<LoginManager>();

            var canvas = Inactive("UI");
            Inactive("UIParticleCamera", canvas.transform).AddComponent<Camera>();
            var root = Inactive("UIRoot", canvas.transform);
            var uiManager = root.AddComponent<UIManager>();
            Inactive("UI3DCamera", root.transform).AddComponent<Camera>();
            Inactive("AlphaBG", Inactive("RatioAdapter", root.transform).transform);
            root.AddComponent<UIRoot>();

            Page<UIMainPage>(root.transform, "MainPage");

            managers.SetActive(true);
            canvas.SetActive(true);
        }

        static T Page<T>(Transform parent, string name) where T : MonoBehaviour
        {
            var go = Inactive(name, parent);
            var page = go.AddComponent<UIPage>();
            var behaviour = go.AddComponent<T>();
            page.onShow.AddTarget(go, "Signal_OnShow");
            return behaviour;
        }
    }
}
