// Namespaces that using lines name but that hold no types; declaring them lets those lines resolve.
namespace Garvirix.Services.State { }
namespace Garvirix.Services.Facebook { }
namespace Garvirix.Materials { }
namespace Garvirix.Helpers.Controls.Views { }
