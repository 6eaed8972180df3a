// Stand-in for Xamarin.Forms' gesture recognizers and Command.
using System;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public interface IGestureRecognizer
    {
    }

    public class TapGestureRecognizer : Element, IGestureRecognizer
    {
        public int NumberOfTapsRequired { get; set; } = 1;
        public ICommand Command { get; set; }

        public event EventHandler Tapped;

        internal void SendTapped(View sender)
        {
            if (Command != null && Command.CanExecute(null))
                Command.Execute(null);
            Tapped?.Invoke(sender, EventArgs.Empty);
        }
    }

    public class SwipedEventArgs : EventArgs
    {
    }

    public class SwipeGestureRecognizer : Element, IGestureRecognizer
    {
        public event EventHandler<SwipedEventArgs> Swiped;

        internal void SendSwiped(View sender)
        {
            // Fires with no direction in this stub; in Xamarin.Forms a swipe carries its
            // direction, and a recognizer whose Direction doesn't match isn't fired.
            Swiped?.Invoke(sender, new SwipedEventArgs());
        }
    }

    public class Command : ICommand
    {
        private readonly Action execute;

        public Command(Action execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute();
        }
    }
}
