// Stand-in for Silverlight 5's System.Windows.Application, Deployment, MessageBox and System.Windows.Interop's
// SilverlightHost/Content (headless; the host starts the app and answers message boxes).
using System;
using System.Collections.Generic;
using System.Windows.Interop;
using System.Windows.Threading;

namespace System.Windows
{
    public class Application
    {
        UIElement rootVisual;
        ResourceDictionary resources;

        public Application() { Current = this; }
        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get => resources ?? (resources = new ResourceDictionary()); set => resources = value; }
        internal ResourceDictionary ResourcesIfAny => resources;
        public SilverlightHost Host { get; } = new SilverlightHost();

        /// <summary>Settable by the host (stand-in extra).</summary>
        public bool IsRunningOutOfBrowser { get; set; }

        /// <summary>Setting it makes the tree live (Loaded follows on the next dispatcher turn).</summary>
        public UIElement RootVisual
        {
            get => rootVisual;
            set { if (rootVisual == value) return; rootVisual?.SetLive(false); rootVisual = value; value?.SetLive(true); }
        }

        public event StartupEventHandler Startup;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>Stand-in extra: the host raises Startup with the page's InitParams.</summary>
        public void RaiseStartup(IDictionary<string, string> initParams) => Startup?.Invoke(this, new StartupEventArgs(initParams));

        // An exception escaping a dispatcher turn goes to UnhandledException; true if handled.
        internal static bool RaiseUnhandled(Exception ex)
        {
            var h = Current?.UnhandledException;
            if (h == null) return false;
            var e = new ApplicationUnhandledExceptionEventArgs(ex, false);
            h(Current, e);
            return e.Handled;
        }

        public static void LoadComponent(object component, Uri resourceLocator) => System.Windows.Xaml.XamlLoader.LoadComponent(component, resourceLocator);
    }

    public sealed class Deployment : DependencyObject
    {
        public static Deployment Current { get; } = new Deployment();
    }

    public static class MessageBox
    {
        /// <summary>Stand-in extra: the host's answer (text, caption, button) -> result; default OK.</summary>
        public static Func<string, string, MessageBoxButton, MessageBoxResult> Answer { get; set; }
        public static MessageBoxResult Show(string messageBoxText) => Show(messageBoxText, "", MessageBoxButton.OK);
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button) => Answer?.Invoke(messageBoxText, caption, button) ?? MessageBoxResult.OK;
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        /// <summary>The xap's address; settable by the host (stand-in extra).</summary>
        public Uri Source { get; set; } = new Uri("http://localhost/ClientBin/IxtaVel.xap");
        public Content Content { get; } = new Content();
        public IDictionary<string, string> InitParams { get; set; } = new Dictionary<string, string>();
    }

    public sealed class Content
    {
        /// <summary>Settable by the host (stand-in extra).</summary>
        public double ActualWidth { get; set; } = 1280;
        public double ActualHeight { get; set; } = 1024;
    }
}
