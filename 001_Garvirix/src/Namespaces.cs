// Namespaces that the first commit's using lines name; declaring them lets those lines resolve.
namespace Garvirix.Services.State { }
namespace Garvirix.Services.Facebook { }
namespace Garvirix.Materials { }
namespace Garvirix.Helpers.Controls.Views { }
