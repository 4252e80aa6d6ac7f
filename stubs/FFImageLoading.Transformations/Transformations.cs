// Stand-in for FFImageLoading.Transformations: the transformations the app names.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public class CircleTransformation : ITransformation { }

    public class GrayscaleTransformation : ITransformation { }
}
