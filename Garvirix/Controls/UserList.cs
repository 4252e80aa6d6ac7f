/*
 * A vertical stack that rebuilds its children from the bound Items list whenever that property
 * changes to a non-null value, with one row per user. Each row is a horizontal stack holding a 35
 * by 35 cached image of the user's picture and a label with the first and last names joined by a
 * space. Assigning null leaves the existing rows in place.
 */
using System.Collections;
using System.Collections.Generic;
using Garvirix.Models;
using Xamarin.Forms;
using FFImageLoading.Forms;

namespace Garvirix.Controls
{
	public class UserList : StackLayout
	{
		public IList Items
		{
			get { return (IList)GetValue(ItemsProperty); }
			set { SetValue(ItemsProperty, value); }
		}

		/// <summary>
		/// The callback runs only when the value actually changes, so assigning the same list
		/// instance again does not rebuild, even if its contents changed.
		/// </summary>
		public static readonly BindableProperty ItemsProperty = BindableProperty.Create(
        nameof(Items),
        typeof(IList),
        typeof(UserList),
        default(IList),
        BindingMode.OneWay,
        null,
        HandleBindingPropertyChangedDelegate);
	
        public UserList()
        {
        }

        static void HandleBindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (UserList)bindable;
            if (null == newValue)
            {
                return;
            }
            
            list.OnChanged(newValue);
        }

        void OnChanged(object newList)
        {
            // Items must hold User objects: otherwise the as-cast yields null and the foreach
            // below throws.
            var users = newList as IList<User>;

            // Old rows are removed first, so the children mirror only the latest list and never
            // pile up.
            Children.Clear();

            foreach (var user in users)
            {
                Children.Add(makeCell(user));
            }
        }

		View makeCell(User user)
		{
			StackLayout layout = new StackLayout { Margin=new Thickness(20,0), Orientation=StackOrientation.Horizontal };
            // Fill aspect stretches each picture to the fixed square whatever its own proportions.
            var image = new CachedImage { Source=user.Image, WidthRequest=35,HeightRequest=35,Aspect=Aspect.Fill, VerticalOptions=LayoutOptions.FillAndExpand, HorizontalOptions=LayoutOptions.Start};
            layout.Children.Add(image);
           
			var label = new Label { Text=user.FirstName+" "+user.LastName, HorizontalOptions=LayoutOptions.StartAndExpand, VerticalOptions=LayoutOptions.FillAndExpand  };
            layout.Children.Add(label);
            return layout;
		}
	}
}
