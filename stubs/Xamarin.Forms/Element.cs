// Stand-in for Xamarin.Forms (no registry here serves it): the element tree, with the state
// and events that PartyBox reads and writes. It draws nothing; Platform/Terminal.cs shows it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms
{
    public class Element
    {
        internal Dictionary<string, object> NameScope;

        // the single child of a ContentView or a ContentPage
        private protected View content;

        public Element Parent { get; internal set; }

        // the x:Name that the XAML gave the element
        public string StyleId { get; set; }

        internal virtual IEnumerable<Element> LogicalChildren
        {
            get { if (content != null) yield return content; }
        }

        private protected void SetContent(View value)
        {
            content = value;
            if (value != null)
                value.Parent = this;
        }

        public T FindByName<T>(string name)
        {
            for (Element e = this; e != null; e = e.Parent)
            {
                if (e.NameScope != null)
                {
                    e.NameScope.TryGetValue(name, out object found);
                    return (T)found;
                }
            }
            return default(T);
        }
    }

    public class ElementCollection<T> : Collection<T> where T : Element
    {
        private readonly Element owner;

        public ElementCollection(Element owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            item.Parent = owner;
            base.InsertItem(index, item);
        }
    }

    public class View : Element
    {
        public bool IsVisible { get; set; } = true;
        public LayoutOptions HorizontalOptions { get; set; }
        public LayoutOptions VerticalOptions { get; set; }
        public IList<IGestureRecognizer> GestureRecognizers { get; } = new List<IGestureRecognizer>();

        internal int Row, Column;
    }

    public struct LayoutOptions
    {
        /// <summary>
        /// A bare struct with no alignment or expand flag, unlike Xamarin.Forms, whose
        /// CenterAndExpand centres the view and lets it expand.
        /// </summary>
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions();
    }

    public class ContentView : View
    {
        public View Content
        {
            get { return content; }
            set { SetContent(value); }
        }
    }

    /// <summary>
    /// Empty here; the Xamarin.Forms Frame adds a border, corner radius, shadow and padding.
    /// </summary>
    public class Frame : ContentView
    {
    }

    /// <summary>
    /// Empty here, without the Orientation property and scrolling methods that Xamarin.Forms gives
    /// it.
    /// </summary>
    public class ScrollView : ContentView
    {
    }

    public class Layout<T> : View where T : View
    {
        public Layout()
        {
            Children = new ElementCollection<T>(this);
        }

        public ElementCollection<T> Children { get; protected set; }

        internal override IEnumerable<Element> LogicalChildren
        {
            get { return Children; }
        }
    }

    public class StackLayout : Layout<View>
    {
    }
}
