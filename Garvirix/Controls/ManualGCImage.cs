/*
 * Keeps a static registry of every constructed image, so that CleanTheHeckUp can drop all their
 * sources at once and then force a full garbage collection. Constructors add to the list, the
 * finalizer removes its own entry, and cleanup empties the list; all three take the list's lock.
 */
using System;
using Xamarin.Forms;
using Image = Xamarin.Forms.Image;
using System.Collections.Generic;

namespace Garvirix.Controls
{
    public class ManualGCImage : Image
    {
        public ManualGCImage()
        {
            lock (stupidImages) stupidImages.Add(this);
        }

        ~ManualGCImage(){
            // The finalizer thread shares the list with the UI thread, so both take its lock.
            lock (stupidImages){
                if (stupidImages.Contains(this)){
                    stupidImages.Remove(this);
                }
            }
        }

        public static void CleanTheHeckUp()
        {
            lock (stupidImages)
            {
                foreach(var image in stupidImages)
                {
                    // The source is set to null on every registered image before the forced
                    // collection, so no registered control still refers to its picture when it
                    // runs.
                    image.Source = null; 
                }

                // The list is cleared after the loop rather than inside it, because changing a
                // List while a foreach walks it throws.
                stupidImages.Clear();
            }

            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        }
  
        public static List<ManualGCImage> stupidImages {get;set;} = new List<ManualGCImage>();
    }
}
