// Empty namespaces that the code names only in `using` lines.
namespace NORDEVEX.Shared { }
namespace NORDEVEX.Compute { }
namespace NORDEVEX.Data { }
namespace NORDEVEX.Common { }
namespace NORDEVEX.Patterns { }
namespace NORDEVEX.Addressable { }
namespace NORDEVEX.Client { }
namespace NORDEVEX_SHARED { }
namespace DataAbstraction { }
