// Stand-in for Xamarin.Forms' views: their state and events, as PartyBox uses them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Xamarin.Forms
{
    public class Label : View
    {
        public string Text { get; set; }
    }

    public class Button : View
    {
        public string Text { get; set; }

        public event EventHandler Clicked;

        internal void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Keyboard
    {
        public static Keyboard Numeric { get; } = new Keyboard();
    }

    public class InputView : View
    {
        /// <summary>
        /// Text is a plain property here, so typing raises no TextChanged, unlike Xamarin.Forms'
        /// Entry and Editor.
        /// </summary>
        public string Text { get; set; }
        public string Placeholder { get; set; }
        public Keyboard Keyboard { get; set; }
    }

    public class Entry : InputView
    {
    }

    public class Editor : InputView
    {
    }

    public class CheckBox : View
    {
        /// <summary>
        /// Toggling IsChecked raises no CheckedChanged here, unlike Xamarin.Forms' CheckBox.
        /// </summary>
        public bool IsChecked { get; set; }
    }

    public class Picker : View
    {
        public string Title { get; set; }
        public IList<string> Items { get; } = new List<string>();
        /// <summary>
        /// Setting SelectedIndex raises no SelectedIndexChanged here, unlike Xamarin.Forms' Picker.
        /// </summary>
        public int SelectedIndex { get; set; } = -1;

        public object SelectedItem
        {
            get { return SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex] : null; }
        }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem)
        {
            SelectedItem = selectedItem;
        }

        public object SelectedItem { get; }
    }

    public class ListView : View
    {
        private IEnumerable itemsSource;
        private object selectedItem;

        // A new source drops the selection, and says so with a null item.
        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                itemsSource = value;
                if (selectedItem != null)
                    Select(null);
            }
        }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        internal void Select(object item)
        {
            selectedItem = item;
            ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item));
        }
    }

    public class Image : View
    {
        public ImageSource Source { get; set; }
    }

    public class ImageSource
    {
        internal string Resource;
        internal Assembly Assembly;

        public static ImageSource FromResource(string resource, Assembly sourceAssembly)
        {
            return new ImageSource { Resource = resource, Assembly = sourceAssembly };
        }

        internal bool Exists
        {
            get { return Assembly.GetManifestResourceInfo(Resource) != null; }
        }

        public override string ToString()
        {
            return Resource;
        }
    }
}
