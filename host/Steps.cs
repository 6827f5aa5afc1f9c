// The player's steps after the boot: taps on buttons (the method a button's listener calls), swipes on the touch screen, frames.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Host
{
    public class StepFailed : Exception
    {
        public StepFailed(string message, Exception inner = null) : base(message, inner) { }
    }

    public static class Steps
    {
        const int SettleFrames = 30, SettleLimit = 900, UntilLimit = 30000;

        // The server stand-in of this host's boot, which server:stop and server:start stop and start again when the host started it.
        public static GameServerProcess Server;

        // Does one step, lets what it started settle, and says where the game is: "page X, popup Y".
        public static string Do(string step)
        {
            if (step.StartsWith("frames:"))
                for (int i = int.Parse(step.Substring(7)); i > 0; i--) Boot.Frame();
            else if (step.StartsWith("until:"))
                Until(step.Substring(6));
            else if (step == "server:stop" || step == "server:start")
                ServerStep(step == "server:start");
            else if (step.StartsWith("swipe:"))
                Swipe(step.Substring(6).Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray());
            else
                Tap(step);
            Settle();
            string where = Where();
            Console.WriteLine("step " + step + ": " + where);
            return where;
        }

        public static string Where()
        {
            UIManager ui = UIManager.Instance;
            return "page " + (ui == null || ui.ActivePageName == "" ? "none" : ui.ActivePageName)
                + ", popup " + (ui == null || ui.FrontPopup == null ? "none" : ui.FrontPopup.name)
                + (UIRoot.Instance != null && UIRoot.Instance.networkErrorGo.activeInHierarchy ? ", network error" : "");
        }

        // The player loses the server mid-session (the stand-in stopped), or it is back (started again on its ports).
        static void ServerStep(bool start)
        {
            if (Server == null || !Server.Started) throw new StepFailed("the server stand-in was started apart (--server), not by this host");
            if (start) Server.Start();
            else Server.Stop();
        }

        // Frames until the page and the front popup have stood still for a moment.
        public static void Settle()
        {
            string last = Where();
            for (int frame = 0, still = 0; frame < SettleLimit && still < SettleFrames; frame++)
            {
                Boot.Frame();
                string now = Where();
                still = now == last ? still + 1 : 0;
                last = now;
            }
        }

        // Frames until an active component of the type shows (what another player's doing brings, as a friend's challenge notice),
        // or of one of the types given apart by commas (the ends that the play decides, as a mini game won or not).
        static void Until(string typeName)
        {
            Type[] types = typeName.Split(',').Select(ComponentType).ToArray();
            for (int frame = 0; types.All(type => UnityEngine.Object.FindObjectsOfType(type, false).Length == 0); frame++)
            {
                if (frame == UntilLimit) throw new StepFailed("no active " + typeName + " within " + UntilLimit + " frames");
                Boot.Frame();
            }
        }

        static Type ComponentType(string typeName)
        {
            Type type = typeof(UIRoot).Assembly.GetTypes().FirstOrDefault(t => t.FullName == typeName)
                ?? typeof(UIRoot).Assembly.GetTypes().FirstOrDefault(t => t.Name == typeName && typeof(Component).IsAssignableFrom(t));
            if (type == null) throw new StepFailed("no component type " + typeName);
            return type;
        }

        // "Type.Method", "Type#N.Method" (the N-th active one, from 1) or "Type.Method:arg,arg": the method on that component, on an object the player can see.
        static void Tap(string step)
        {
            int colon = step.IndexOf(':');
            string target = colon < 0 ? step : step.Substring(0, colon);
            string[] args = colon < 0 ? new string[0] : step.Substring(colon + 1).Split(',');
            int dot = target.LastIndexOf('.');
            if (dot < 0) throw new StepFailed("not a step: " + step);
            string typeName = target.Substring(0, dot), methodName = target.Substring(dot + 1);
            int nth = 1, hash = typeName.IndexOf('#');
            if (hash >= 0)
            {
                nth = int.Parse(typeName.Substring(hash + 1));
                typeName = typeName.Substring(0, hash);
            }
            Type type = ComponentType(typeName);
            var found = UnityEngine.Object.FindObjectsOfType(type, false);
            if (found.Length < nth) throw new StepFailed("no active " + typeName + (nth > 1 ? " #" + nth : "") + " in the scenes");
            Component component = (Component)found[nth - 1];
            MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
            if (method == null) throw new StepFailed(typeName + " has no " + methodName + " taking " + args.Length + " arguments");
            object[] values = method.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
            try
            {
                method.Invoke(component, values);
            }
            catch (TargetInvocationException e)
            {
                throw new StepFailed(step + " threw " + e.InnerException, e.InnerException);
            }
        }

        static object Convert(string value, Type type)
        {
            if (type == typeof(string)) return value;
            if (type.IsEnum) return Enum.Parse(type, value);
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        // A one-finger swipe from (x0, y0) to (x1, y1) in screen pixels: down, ten moves a frame apart, up.
        static void Swipe(float[] p)
        {
            if (p.Length != 4) throw new StepFailed("a swipe takes x0,y0,x1,y1");
            Vector2 from = new Vector2(p[0], p[1]), to = new Vector2(p[2], p[3]);
            HeadlessLoop.SetTouches(new Touch { fingerId = 0, position = from, phase = TouchPhase.Began });
            Boot.Frame();
            for (int i = 1; i <= 10; i++)
            {
                HeadlessLoop.SetTouches(new Touch { fingerId = 0, position = Vector2.Lerp(from, to, i / 10f), phase = TouchPhase.Moved });
                Boot.Frame();
            }
            HeadlessLoop.SetTouches(new Touch { fingerId = 0, position = to, phase = TouchPhase.Ended });
            Boot.Frame();
            HeadlessLoop.SetTouches();
        }
    }
}
