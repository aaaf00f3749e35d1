// Stand-in for the Android host (Mono.Android and AndroidX): only the members that BriradorDroid
// and the other stand-ins call, and, in Host, what the phone's system does to the app.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.OS;

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public ICollection<string> KeySet() => values.Keys;

        public string GetString(string key) => values.TryGetValue(key, out var value) ? value : null;

        public void PutString(string key, string value) => values[key] = value;
    }
}

namespace Android.Content
{
    public class Context
    {
        // The app's private folder, where the Essentials stand-in keeps preferences and secure storage.
        public string FilesDir { get; internal set; }
    }

    public class Intent
    {
        public Bundle Extras { get; private set; }

        public Intent PutExtra(string name, string value)
        {
            (Extras ??= new Bundle()).PutString(name, value);
            return this;
        }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple, SingleTop }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public Content.PM.LaunchMode LaunchMode { get; set; }
    }

    public class Activity : Context
    {
        public Intent Intent { get; internal set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnNewIntent(Intent intent) { }

        internal void Create(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        internal void NewIntent(Intent intent) => OnNewIntent(intent);
    }

    // What the phone's system does (no Android API): the main thread, launching the app's main
    // activity, handing it later intents, and what it shows outside the app (alerts, browser).
    public static class Host
    {
        public static readonly List<string> Shown = new List<string>();
        static readonly MainThread main = new MainThread();

        public static void Post(Action action) => main.Post(_ => action(), null);

        // Runs the action on the main thread, then the work it left there until none is pending.
        public static void Run(Action action)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(main);
            try
            {
                action();
                main.Pump();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        public static Activity Launch(Assembly app, string filesDir, Intent intent)
        {
            var type = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var activity = (Activity)Activator.CreateInstance(type);
            activity.FilesDir = filesDir;
            activity.Intent = intent;
            activity.Create(null);
            return activity;
        }

        public static void Deliver(Activity activity, Intent intent) => activity.NewIntent(intent);

        class MainThread : SynchronizationContext
        {
            readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
            int pending;

            public override void Post(SendOrPostCallback callback, object state) => queue.Add((callback, state));

            public override void OperationStarted() => Interlocked.Increment(ref pending);

            public override void OperationCompleted() => Interlocked.Decrement(ref pending);

            // An async void method counts as pending until it ends; a stuck one is waited 30 s.
            public void Pump()
            {
                while (queue.TryTake(out var work, pending > 0 ? 30000 : 0))
                {
                    work.Item1(work.Item2);
                }
            }
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        // The stand-in has no compiled resources whose ids could move.
        public static void UpdateIdValues() { }
    }
}

namespace Android.Views
{
    public class View
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }

        public void Layout(int l, int t, int r, int b)
        {
            bool changed = l != Left || t != Top || r != Right || b != Bottom;
            (Left, Top, Right, Bottom) = (l, t, r, b);
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int l, int t, int r, int b) { }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => children.Count;

        public void AddView(View child) => children.Add(child);

        public View GetChildAt(int index) => children[index];
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : Android.Views.ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
    }
}
