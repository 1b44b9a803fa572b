// Namespaces that the first commit names only in `using` lines (GAPS §7).
namespace NORDEVEX.Shared { }
namespace NORDEVEX.Compute { }
namespace NORDEVEX.Data { }
namespace NORDEVEX.Common { }
namespace NORDEVEX.Patterns { }
namespace NORDEVEX.Addressable { }
namespace NORDEVEX.Client { }
namespace NORDEVEX_SHARED { }
namespace DataAbstraction { }
