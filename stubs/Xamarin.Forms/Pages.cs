// Stand-in for Xamarin.Forms' application, pages and navigation.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class Application : Element
    {
        private Page mainPage;

        public Page MainPage
        {
            get { return mainPage; }
            set
            {
                mainPage = value;
                value.Parent = this;
            }
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }

        internal void SendStart()
        {
            OnStart();
        }
    }

    public interface INavigation
    {
        Task PushAsync(Page page);
        Task<Page> PopAsync();
    }

    public class Page : Element
    {
        // the platform shows alerts; the terminal sets this
        internal static Action<string, string, string> AlertRequested;

        public INavigation Navigation
        {
            get
            {
                for (Element e = this; e != null; e = e.Parent)
                {
                    if (e is NavigationPage navigationPage)
                        return navigationPage;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns a finished task at once, whereas Xamarin.Forms completes it only when the user
        /// dismisses the alert.
        /// </summary>
        public Task DisplayAlert(string title, string message, string cancel)
        {
            AlertRequested?.Invoke(title, message, cancel);
            return Task.CompletedTask;
        }

        protected virtual void OnAppearing()
        {
        }

        internal void SendAppearing()
        {
            OnAppearing();
        }
    }

    public class ContentPage : Page
    {
        public View Content
        {
            get { return content; }
            set { SetContent(value); }
        }
    }

    public class NavigationPage : Page, INavigation
    {
        private readonly List<Page> stack = new List<Page>();

        public NavigationPage(Page root)
        {
            root.Parent = this;
            stack.Add(root);
        }

        public Page CurrentPage
        {
            get { return stack[stack.Count - 1]; }
        }

        /// <summary>
        /// Only the pushed page gets OnAppearing; Xamarin.Forms also calls OnDisappearing on the
        /// page it covers.
        /// </summary>
        public Task PushAsync(Page page)
        {
            page.Parent = this;
            stack.Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync()
        {
            if (stack.Count < 2)
                return Task.FromResult<Page>(null);
            Page popped = CurrentPage;
            stack.Remove(popped);
            CurrentPage.SendAppearing();
            return Task.FromResult(popped);
        }
    }

    public static class DependencyService
    {
        private static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public static void RegisterSingleton<T>(T instance) where T : class
        {
            services[typeof(T)] = instance;
        }

        public static T Get<T>() where T : class
        {
            return services.TryGetValue(typeof(T), out object service) ? (T)service : null;
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public static class Log
    {
        /// <summary>
        /// Writes straight to standard error, unlike Xamarin.Forms, which passes the message to its
        /// registered log listeners.
        /// </summary>
        public static void Warning(string category, string message)
        {
            Console.Error.WriteLine(category + ": " + message);
        }
    }
}
