// Stands in for the phone platform (Android) of Xamarin.Forms, headless: what Forms.Init and the activity's
// LoadApplication do there. Init hands Xamarin.Forms the platform services (one main-thread dispatcher), the
// device info and idiom, and the system resources; LoadApplication makes the application current, starts it and
// shows its main page (the page appears, as when its renderer is attached on the phone). No renderer is made.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace XamarinForms.Platform
{
    public static class Platform
    {
        static readonly object mLock = new object();
        static MainThreadDispatcher mDispatcher;
        static Application mApplication;
        static Page mShownPage;
        static OSAppTheme mRequestedTheme = OSAppTheme.Light;

        /// <summary>The theme of the system (the phone's dark mode setting); Light unless set.</summary>
        public static OSAppTheme RequestedTheme
        {
            get => mRequestedTheme;
            set
            {
                if (mRequestedTheme == value)
                    return;

                mRequestedTheme = value;
                var application = mApplication;
                if (application != null)
                    InvokeOnMainThread(() => application.TriggerThemeChanged(new AppThemeChangedEventArgs(value)));
            }
        }

        public static void Init()
        {
            lock (mLock)
            {
                if (mDispatcher != null)
                    return;

                mDispatcher = new MainThreadDispatcher();
                Device.PlatformServices = new PlatformServices(mDispatcher);
                Device.Info = new PlatformDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                Device.SetFlags(new List<string>());
                Device.SetFlowDirection(FlowDirection.LeftToRight);

                DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
                // no renderers here: only the dependencies, effects and fonts the loaded assemblies export
                Registrar.RegisterAll(new Type[0]);
            }
        }

        /// <summary>On the main thread: makes the application current, sends its start and shows its main page.</summary>
        public static void LoadApplication(Application application)
        {
            InvokeOnMainThread(() =>
            {
                if (mApplication != null)
                    mApplication.PropertyChanged -= OnApplicationPropertyChanged;

                mApplication = application;
                Application.SetCurrentApplication(application);
                application.PropertyChanged += OnApplicationPropertyChanged;

                application.SendStart();
                ShowPage(application.MainPage);
            });
        }

        /// <summary>Creates the application on the main thread, then loads it (see LoadApplication).</summary>
        public static Application LoadApplication(Func<Application> createApplication)
        {
            Application application = null;
            InvokeOnMainThread(() => application = createApplication());
            LoadApplication(application);
            return application;
        }

        /// <summary>Runs the action on the main thread and waits for it; its exception is thrown to the caller.</summary>
        public static void InvokeOnMainThread(Action action)
        {
            Dispatcher.Invoke(action);
        }

        /// <summary>Runs the function on the main thread (its continuations come back to it) and completes with it.</summary>
        public static Task RunOnMainThreadAsync(Func<Task> function)
        {
            return RunOnMainThreadAsync(async () =>
            {
                await function();
                return true;
            });
        }

        /// <summary>Runs the function on the main thread (its continuations come back to it) and completes with it.</summary>
        public static Task<T> RunOnMainThreadAsync<T>(Func<Task<T>> function)
        {
            var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Dispatcher.BeginInvoke(async () =>
            {
                try
                {
                    completion.SetResult(await function());
                }
                catch (Exception ex)
                {
                    completion.SetException(ex);
                }
            });
            return completion.Task;
        }

        internal static void OnUnhandledException(Exception exception)
        {
            Console.Error.WriteLine("Unhandled exception on the main thread: " + exception);
        }

        static MainThreadDispatcher Dispatcher => mDispatcher ?? throw new InvalidOperationException("Platform.Init has not been called.");

        static void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
                ShowPage(((Application)sender).MainPage);
        }

        // The page shown by the activity: the old one disappears and the new one appears, as their renderers are
        // detached and attached on the phone.
        static void ShowPage(Page page)
        {
            if (mShownPage == page)
                return;

            if (mShownPage != null)
            {
                ((IPageController)mShownPage).SendDisappearing();
                if (mShownPage is Shell oldShell)
                    oldShell.PropertyChanged -= OnShellPropertyChanged;
            }

            mShownPage = page;

            if (page is Shell shell)
            {
                shell.PropertyChanged += OnShellPropertyChanged;
                CreateShellContent(shell);
            }

            if (page != null)
                ((IPageController)page).SendAppearing();
        }

        static void OnShellPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Shell.CurrentState))
                CreateShellContent((Shell)sender);
        }

        // On the phone the shell's renderer creates the page of the shell content it shows; here it is created
        // the same way when the shell is shown and whenever its current state changes.
        static void CreateShellContent(Shell shell)
        {
            var content = shell.CurrentItem?.CurrentItem?.CurrentItem;
            if (content != null)
                ((IShellContentController)content).GetOrCreateContent();
        }
    }
}
