// Namespaces that files of the first commit name in using directives but that hold none of the
// types they read here; declaring them lets those directives resolve.
namespace Raldalio.Core.Utils { }
namespace Raldalio.Core.Models { }
namespace Raldalio.Core.Models.Payroll { }
namespace Raldalio.Core.Cryptography { }
namespace Raldalio.Core.Entities.Tenant.Employment { }
namespace Raldalio.Core.Contracts { }
namespace Raldalio.Core.Constants { }
namespace Raldalio.Core.AuthModules { }
namespace Raldalio.Core.Push { }
