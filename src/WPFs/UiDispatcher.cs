using System;
using System.Threading;
using System.Windows;


namespace LormeDor.Plugins.CalleLio.WPFs
{
    /// <summary>
    /// Plugins have no WPF Application of their own. The static constructor starts one on a
    /// dedicated background STA thread the first time this type is used, so it does not keep the
    /// process alive.
    /// </summary>
    public class UiDispatcher
    {
        static UiDispatcher()
        {
            Initialize();
        }

        public static void DispatcherCallback(Action Callback)
        {
            // Without a dispatcher the callback is silently skipped.
            if (System.Windows.Application.Current?.Dispatcher == null)
                return;

            System.Windows.Application.Current.Dispatcher.Invoke(Callback);
        }

        public static T DispatcherCallback<T>(Func<T> Callback)
        {
            // Returns default(T) when no dispatcher exists.
            return System.Windows.Application.Current?.Dispatcher != null ? System.Windows.Application.Current.Dispatcher.Invoke(Callback) : default(T);
        }


        private static void Initialize()
        {
            using (ManualResetEvent uiThreadStartedSignal = new ManualResetEvent(false))
            {
                Thread uiThread = new Thread(() =>
                {
                    // OnExplicitShutdown keeps the application alive when the last window closes,
                    // so later popups still have a dispatcher.
                    var app = new System.Windows.Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
                    StartupEventHandler startupHandler = null;
                    startupHandler = (s, e) =>
                    {
                        uiThreadStartedSignal.Set();
                        app.Startup -= startupHandler;
                    };
                    app.Startup += startupHandler;
                    app.Run();
                });

                uiThread.SetApartmentState(ApartmentState.STA);
                uiThread.IsBackground = true;
                uiThread.Start();

                // Blocks until Startup fires, so Application.Current is set before any callback is
                // dispatched.
                uiThreadStartedSignal.WaitOne();
            }
        }
    }
}
