/*
 * Builds a wrap layout with one square child view per item of the bound list, made from Template,
 * plus an optional trailing view made from FinalItem. Setting ItemsSource rebuilds every child
 * from scratch. If the list raises collection-change notifications, each change queues another
 * full rebuild on the main thread. Children are first sized from App.screenWidth, and Resize later
 * re-sizes them from the control's measured width.
 */
namespace Garvirix.Controls
{
    using System;
    using System.Linq;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using Xamarin.Forms;

    public class CustomWrapList : WrapLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create("ItemsSource", typeof(IList), typeof(CustomWrapList), null, BindingMode.TwoWay,
                                                        propertyChanged: HandleBindingPropertyChangedDelegate);

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate Template { get; set; }

        public DataTemplate FinalItem { get; set; }

        public CustomWrapList()
        {
            this.Padding = 0;

            this.Orientation = StackOrientation.Horizontal;

            // ItemsSource is still its default null here and the templates are unset, so this call
            // only clears Children.
            this.Layout(this.ItemsSource);
        }

        // The rebuild handler on the current source, removed when the source is replaced.
        NotifyCollectionChangedEventHandler rebuild;

        private static void HandleBindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (CustomWrapList)bindable;
            var incc = newValue as INotifyCollectionChanged;

            if (oldValue is INotifyCollectionChanged old)
            {
                // Works because rebuild holds the handler attached when the old list was set, so
                // the same delegate is detached.
                old.CollectionChanged -= control.rebuild;
            }
            if (incc != null)
            {
                // The lambda captures newValue, so each later notification rebuilds from that same
                // list object.
                control.rebuild = (sender, args) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        control.OnChanged(newValue);
                    });
                };
                incc.CollectionChanged += control.rebuild;
            }

            // call for the initial source
            control.OnChanged(newValue);
        }

        private void OnChanged(object newList)
        {
            this.Layout(newList as IList);
        }

        private void Layout(IList list)
        {
            try
            {
                Children.Clear();

                // A quarter of the floored screen width gives four squares per row, e.g. 375.6
                // floors to 375, giving 93.75.
                var size = Math.Floor(App.screenWidth) / 4;

                if (list != null)
                {
                    foreach (var item in list)
                    {
                        // A null Template or content that is not a View throws here, and the catch
                        // below logs it, keeping the children added so far.
                        BindableObject bo = this.Template.CreateContent() as BindableObject;
                        bo.BindingContext = item;

                        View view = bo as View;
                        view.WidthRequest = size;
                        view.HeightRequest = size;

                        this.Children.Add(view);
                    }
                }

                if (this.FinalItem != null)
                {
                    BindableObject bo = this.FinalItem.CreateContent() as BindableObject;
                    // The trailing view binds to the control's own BindingContext rather than to
                    // any list item.
                    bo.BindingContext = this.BindingContext;

                    View view = bo as View;
                    view.WidthRequest = size;
                    view.HeightRequest = size;
                    view.Margin = new Thickness(0);

                    this.Children.Add(view);
                }
            }
            catch (Exception exception)
            {
                Debug.error(exception.ToString());
            }
        }

        public void Resize()
        {
            var size = this.Width / 4;
            // A minimum of 50 also covers an unmeasured Width of -1 and narrow widths, e.g. 160 /
            // 4 = 40 becomes 50.
            size = Math.Max(size, 50);

            foreach (View view in this.Children)
            {
                view.WidthRequest = size;
                view.HeightRequest = size;
            }
        }
    }
}
