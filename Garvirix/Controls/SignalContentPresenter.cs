/*
 * A ContentPresenter that passes its content's binding context to a registered callback each time
 * it is given a size, before the base layout runs. No call is made while the content, its binding
 * context or the callback is missing.
 */
using Xamarin.Forms;

namespace Garvirix.Controls
{
	public class SignalContentPresenter : ContentPresenter
    {

        public ObjectCallbackHandler bindingCallback { get; set; }

        public SignalContentPresenter()
        {
        }

        /// <summary>
        /// This has the same effect as setting bindingCallback, so a later call replaces the
        /// earlier callback.
        /// </summary>
        public void SetCallback(ObjectCallbackHandler action)
        {
            bindingCallback = action;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            if (Content != null && Content.BindingContext != null && bindingCallback != null)
            {                
                bindingCallback(Content.BindingContext);
            }

            base.OnSizeAllocated(width, height);
        }
    }
}
